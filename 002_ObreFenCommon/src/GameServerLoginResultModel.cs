/*
 * Bundles what a game server login produces: a callback for success, a callback for cancel, the
 * resulting IResult and the login receiver. Every member is settable and starts as null until
 * assigned, so a callback must be checked before it is invoked.
 */
using System;

namespace ObreFen.Common
{
    /// <summary>
    /// Result model of game server login action.
    /// </summary>
    public class GameServerLoginResultModel
    {
        #region Properties

        /// <summary>
        /// The success login operation.
        /// </summary>
        public Func<IResult> SuccessLoginCallback
        {
            // Invoking either callback returns an IResult to the caller.
            get;
            set;
        }

        /// <summary>
        /// The login operation cancel.
        /// </summary>
        public Func<IResult> CancelLoginCallback
        {
            get;
            set;
        }

        /// <summary>
        /// The represents the result login entity.
        /// </summary>
        public IResult Result
        {
            get;
            set;
        }

        /// <summary>
        /// The login receiver for game server.
        /// </summary>
        public ILoginReceiver LoginReceiver
        {
            get;
            set;
        }

        #endregion Properties
    }
}
