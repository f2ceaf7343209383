/*
 * Handles user sign-in, validation and creation against the service's user list. The user list is
 * fetched once on first use and cached in _users. AddUser clears that cache so the next access
 * reloads the list. Stored password hashes come in two formats: a bare PBKDF2 hash made with the
 * shared SALT, or a "salt|iterations|hash" string. Login picks the check that matches the format,
 * while AddUser always writes the delimited format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Service;

namespace ObreFen.WPF
{
    public class AuthenticationManager
    {
        /// <summary>
        /// Base64 text decoded by HashPassword when no salt is passed; only used for stored hashes
        /// without a '|' delimiter.
        /// </summary>
        private const string SALT = "UExBQ0VIT0xERVJfU0FMVA==";
        private const int NEW_ITERATIONS = 100000;
        private readonly IObreFenService _service;
        /// <summary>
        /// Null means not yet loaded or cleared by AddUser; the Users getter fills it on demand.
        /// </summary>
        private List<IUserDataContract> _users;

        public IUserDataContract AuthenticatedUser { get; private set; }

        public AuthenticationManager(IObreFenService service)
        {
            _service = service;
        }

        public List<IUserDataContract> Users
        {
            get
            {
                return _users ?? (_users = GetUsers());
            }
        }

        public bool HasAnyUsers()
        {
            return Users.Any();
        }

        private List<IUserDataContract> GetUsers()
        {
            // Blocks the calling thread until the service returns; running the call through
            // Task.Run keeps the await from resuming on the caller's context.
            IUserDataContract[] result = Task.Run(async () => await _service.GetUsers()).Result;
            return result.ToList();
        }

        public bool Login(string login, string password)
        {
            // Both sides are lowercased before comparing, so "Admin" and "admin" match the same
            // user.
            login = login.ToLower();

            if (!Users.Any(x => x.Login.ToLower() == login))
            {
                return false;
            }

            var user = Users.First(x => x.Login.ToLower() == login);

            // A '|' marks the per-user format checked by IsValidPassword; otherwise the stored
            // value is compared with a hash made from the shared salt and 1000 iterations.
            bool valid = user.PasswordHash.Contains('|') ? IsValidPassword(password, user.PasswordHash) : HashPassword(password, 1000) == user.PasswordHash;
            if (!valid)
            {
                return false;
            }

            // Set only on success; a failed attempt leaves any earlier AuthenticatedUser in place.
            AuthenticatedUser = user;

            return true;
        }

        public bool ValidateUser(string login, string password, string phoneNumber, out string message)
        {
            message = "";
            login = login.ToLower();

            // Checks run in order and the first failure's message is returned, so a duplicate
            // login is reported before a bad phone or short password.
            if (string.IsNullOrEmpty(login))
            {
                message = string.Format(LocalizationHelper.GetMessageByKey("UserFieldRequired"), "Login");
                return false;
            }

            if (string.IsNullOrEmpty(password))
            {
                message = string.Format(LocalizationHelper.GetMessageByKey("UserFieldRequired"), "Password");
                return false;
            }

            if (Users.Any(x => x.Login.ToLower() == login))
            {
                message = LocalizationHelper.GetMessageByKey("UserAlreadyExistsLogin");
                return false;
            }

            // Requires at least 10 digits in the run returned by NormalizePhone; null or empty
            // input gives length 0 and fails.
            if (NormalizePhone(phoneNumber).Length < 10)
            {
                message = LocalizationHelper.GetMessageByKey("UserInvalidPhone");
                return false;
            }

            if (password.Length < 6)
            {
                message = LocalizationHelper.GetMessageByKey("UserShortPassword");
                return false;
            }

            return true;
        }

        public List<IUserRoleDataContract> GetUserRoles()
        {
            IUserRoleDataContract[] result = Task.Run(async () => await _service.GetUserRoles()).Result;
            return result.ToList();
        }

        public async Task<IResult> AddUser(string login, string password, string phoneNumber, IUserRoleDataContract role)
        {
            string message;

            if (!ValidateUser(login, password, phoneNumber, out message))
            {
                return Result.GenerateFail(message);
            }

            // A fresh 16-byte salt is made for each user. It is stored in the form "<base64
            // salt>|100000|<base64 hash>", which Login recognises by the '|'.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            string passwordHash = Convert.ToBase64String(salt) + "|" + NEW_ITERATIONS + "|" + HashPassword(password, NEW_ITERATIONS, salt);
            IResult result = await _service.AddUser(login, passwordHash, phoneNumber, role);

            // Dropped whether or not the service call succeeded, so the next Users access reloads
            // from the service.
            _users = null;
            
            return result;
        }

        // Users added before the per-user salt have a bare hash made with the shared SALT and 1000 iterations.
        private string HashPassword(string password, int iterations = 1000, byte[] salt = null)
        {
            salt = salt ?? Convert.FromBase64String(SALT);

            // Generate the hash
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations);
            // 24 derived bytes encode to 32 Base64 characters, the same length IsValidPassword
            // compares against.
            return Convert.ToBase64String(pbkdf2.GetBytes(24));
        }

        private bool IsValidPassword(string testPassword, string origDelimHash)
        {
            // Extract salt, iteration count and Base64 hash
            char[] delimiter = { '|' };
            var split = origDelimHash.Split(delimiter);
            // Expects at least three '|'-separated parts; a missing part or a non-numeric
            // iteration count throws instead of returning false.
            byte[] salt = Convert.FromBase64String(split[0]);
            int iterations = Int32.Parse(split[1]);
            string hash = split[2];
            // Hash the password and compare it with the stored hash
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(testPassword, salt, iterations);
            // Uses the salt and iteration count stored with the hash, so users created with
            // different iteration counts still verify.
            if (Convert.ToBase64String(pbkdf2.GetBytes(24)) != hash) return false;
            else return true;
        }

        private string NormalizePhone(string phoneNumber)
        {
            if (String.IsNullOrEmpty(phoneNumber))
            {
                return "";
            }

            var regex = new Regex(@"\d+");
            // Returns the first unbroken run of digits, or an empty string when the input has no
            // digits.
            return regex.Match(phoneNumber).Value;
        }
    }
}
