/*
 * Read-only views of database records: players, users with their role, scenarios, player roles and
 * weapons with their parameters, and tournament entries that join a tournament, team, category and
 * players. Each contract derives from IDbDataContract and so carries an int Id. Scenarios, roles
 * and weapons each give their parameters both as a sequence and through an indexer keyed by a uint
 * identity.
 */
using System;
using System.Collections.Generic;

namespace ObreFen.Common
{
    /// <summary>A record that has a database id.</summary>
    public interface IDbDataContract
    {
        int Id { get; }
    }

    public interface IPlayerDataContract : IDbDataContract
    {
        string Name { get; }
        string NickName { get; }
        string PhoneNumber { get; }
        string Email { get; }
        string ImagePath { get; }
        DateTime BirthDate { get; }
        int Gender { get; }
        string City { get; }
        DateTime LastVisitDate { get; }
        int Age { get; }
        string Address { get; }
        string Passport { get; }
    }

    public interface IUserRoleDataContract : IDbDataContract
    {
        string RoleName { get; }
    }

    public interface IUserDataContract : IDbDataContract
    {
        string Login { get; }
        string PasswordHash { get; }
        string PhoneNumber { get; }
        /// <summary>
        /// The role is a full contract with its own Id, not just a name.
        /// </summary>
        IUserRoleDataContract UserRole { get; }
    }

    /// <summary>A scenario with its parameters and the roles it offers.</summary>
    public interface IScenarioDataContract : IDbDataContract
    {
        string Code { get; }
        string DisplayName { get; }
        string Description { get; }
        bool IsSystem { get; }
        string ImagePath { get; }
        bool IsReadOnly { get; }
        string LocalizationCode { get; }
        IEnumerable<IParameterContractBase> Parameters { get; }
        /// <summary>
        /// Looks up one parameter by its numeric identity, as an alternative to searching
        /// Parameters.
        /// </summary>
        IParameterContractBase this[uint identity] { get; }
        IEnumerable<IPlayerRoleDataContract> Roles { get; }
        DateTime UpdatedAt { get; }
        bool ShuffleSounds { get; }
        /// <summary>
        /// A default interface member: it is true only when Code is exactly "RoyalBattle" (ordinal,
        /// case-sensitive comparison). Implementing classes get it without declaring it, but it can
        /// be reached only through the interface type.
        /// </summary>
        bool IsRoyalBattle => Code == "RoyalBattle";
    }

    public interface IPlayerRoleDataContract : IDbDataContract
    {
        /// <summary>
        /// The scenario that offers this role; IScenarioDataContract.Roles gives the relation from
        /// the other side.
        /// </summary>
        IScenarioDataContract Scenario { get; }
        string Code { get; }
        string DisplayName { get; }
        string Description { get; }
        bool IsSystem { get; }
        string ImagePath { get; }
        string LocalizationCode { get; }
        IEnumerable<IParameterContractBase> Parameters { get; }
        IParameterContractBase this[uint identity] { get; }
        /// <summary>
        /// True when Code equals the enum member name that PlayerRoleType.Default.ToString()
        /// returns; any other spelling or casing of that name gives false.
        /// </summary>
        bool IsScenarioDefaultRole => Code == PlayerRoleType.Default.ToString();
    }

    public interface IWeaponDataContract : IDbDataContract
    {
        WeaponType WeaponType { get; }
        /// <summary>
        /// A role contract, so it also leads to that role's scenario.
        /// </summary>
        IPlayerRoleDataContract RecommendedRole { get; }
        string Code { get; }
        string DisplayName { get; }
        string Description { get; }
        bool IsSystem { get; }
        IEnumerable<IParameterContractBase> Parameters { get; }
        IParameterContractBase this[uint identity] { get; }
    }

    public interface ITournamentDataContract : IDbDataContract
    {
        string TournamentName { get; }
    }

    public interface ITeamDataContract : IDbDataContract
    {
        string TeamName { get; }
    }

    public interface ICategoryDataContract : IDbDataContract
    {
        string CategoryName { get; }
    }

    /// <summary>A team's entry in a tournament category, with its players.</summary>
    public interface ITeamCardContract : IDbDataContract
    {
        ITournamentDataContract Tournament { get; }
        ITeamDataContract Team { get; }
        ICategoryDataContract Category { get; }
        /// <summary>
        /// An array rather than a sequence, so callers can count and index the players directly.
        /// </summary>
        IPlayerDataContract[] Players { get; }
    }
}
