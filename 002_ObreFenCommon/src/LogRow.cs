/*
 * Keeps one log message together with the local time the row was created. The time is fixed once
 * in the constructor, and DateText formats it for display down to milliseconds.
 */
using System;

namespace ObreFen.Common
{
    /// <summary>
    /// Log data keeper.
    /// </summary>
    public class LogRow
    {
        #region Properties

        /// <summary>
        /// Date and time of log action creation.
        /// </summary>
        public DateTime Date
        {
            get;
        }

        /// <summary>
        /// Human readable Date and time of log action creation.
        /// </summary>
        public string DateText
        {
            get
            {
                // The "fff" part adds milliseconds after a space, so a time of 14:05:09.042 shows
                // as "14:05:09 042".
                return this.Date.ToString("yyyy.MM.dd HH:mm:ss fff");
            }
        }

        /// <summary>
        /// Log message.
        /// </summary>
        public string Message
        {
            get;
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Default constructor of <see cref="LogRow"/>.
        /// </summary>
        /// <param name="message">Log message.</param>
        public LogRow(string message)
        {
            // Local time, not UTC, is taken once here, and it can't change afterwards because Date
            // has no setter.
            this.Date = DateTime.Now;

            this.Message = message;
        }

        #endregion Constructor
    }
}
