/*
 * Holds the text for a two-button confirmation dialog: the window title, the message and the
 * captions for the yes and no buttons. The four-argument constructor takes every caption directly.
 * The two-argument one chains to it with captions looked up through LocalizationHelper under the
 * keys Common.Yes and Common.No, so the default buttons follow the localization. Every property
 * stays settable after construction, so callers can change any text later.
 */
namespace ObreFen.Common
{
    /// <summary>
    /// Describe dialog window model with Yes or No buttons.
    /// </summary>
    public class YesNoDialogModel
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="title">Title of window.</param>
        /// <param name="message">Message contents.</param>
        /// <param name="yesButtonCaption">String that describes captions for button (Yes in this sample).</param>
        /// <param name="noButtonCaption">String that describes captions for button (No in this sample).</param>
        public YesNoDialogModel(string title, string message, string yesButtonCaption, string noButtonCaption)
        {
            // When this is reached through the two-argument constructor, both localized captions
            // have already been looked up before this body runs. Values are stored unchanged, and
            // null or empty strings are accepted.
            this.Title = title;
            this.Message = message;
            this.YesButtonCaption = yesButtonCaption;
            this.NoButtonCaption = noButtonCaption;
        }

        /// <summary>
        /// Two parameter variant constructor.
        /// </summary>
        /// <param name="title">Title of window.</param>
        /// <param name="message">Message contents.</param>
        public YesNoDialogModel(string title, string message) : this(title, message, LocalizationHelper.GetTitleByKey("Common.Yes"), LocalizationHelper.GetTitleByKey("Common.No"))
        {
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Title of dialog window.
        /// </summary>
        public string Title
        {
            // Title is stored separately from Message, so either can be replaced without affecting
            // the other.
            get;
            set;
        }

        /// <summary>
        /// The main message on the window.
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// The text for the button with truth response.
        /// </summary>
        public string YesButtonCaption
        {
            // This holds either a caption passed in or the Common.Yes lookup result, and it can be
            // overwritten at any time.
            get;
            set;
        }

        /// <summary>
        /// The text for the button with negative response.
        /// </summary>
        public string NoButtonCaption
        {
            // Likewise this holds either a caller's caption or the Common.No lookup result.
            get;
            set;
        }

        #endregion Public properties
    }
}
