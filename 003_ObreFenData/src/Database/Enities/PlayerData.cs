/*
 * A player's profile, held as plain fields with no references: names, contact details, image path,
 * birth date, gender as an integer, city, last visit date, address and passport.
 */
using System;

namespace ObreFen.Data.Database.Enities
{
    public class PlayerData : BaseModel<PlayerData>
    {
        public string Name { get; set; }
        public string NickName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string ImagePath { get; set; }
        public DateTime BirthDate { get; set; }
        public int Gender { get; set; }
        public string City { get; set; }
        public DateTime LastVisitDate { get; set; }
        public string Address { get; set; }
        public string Passport { get; set; }
    }
}
