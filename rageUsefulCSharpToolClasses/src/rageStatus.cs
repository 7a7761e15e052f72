namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// Result object for the outcome of an operation: success or error, with a message and an
    /// optional help link.
    /// </summary>
    public class rageStatus
    {
        /// <summary>
        /// Only two states exist; there is no warning level.
        /// </summary>
        private enum eStatusType
        {
            /// <summary>
            /// The default constructor always uses this state.
            /// </summary>
            SUCCESS = 0,
            /// <summary>
            /// Either message constructor sets this state, even when the message is empty.
            /// </summary>
            ERRORS  = 1,
        };

        // PURPOSE: Constructor
        // PARAMS-- None
        public rageStatus()
        {
            // Messages start as "" rather than null so callers can compare or print them without a
            // null check.
            m_strErrorMessage = "";
            m_strErrorHelpURL = "";
            m_eStatus = eStatusType.SUCCESS;
        }

        // PURPOSE: Constructor
        // PARAMS: strErrorOccurred - a message passed back from a function called by the object creator
        // noting a non-success error
        public rageStatus(string strErrorMessage)
        {
            // Any string, even "", marks the status as failed; use the parameterless constructor
            // for success.
            m_strErrorMessage = strErrorMessage;
            m_strErrorHelpURL = "";
            m_eStatus = eStatusType.ERRORS;
        }

        // PURPOSE: Constructor
        // PARAMS: strErrorOccurred - a message passed back from a function called by the object creator
        // noting a non-success error
        public rageStatus(string strErrorMessage, string strErrorHelpURL)
        {
            // The help link is stored as given; nothing checks its format.
            m_strErrorMessage = strErrorMessage;
            m_strErrorHelpURL = strErrorHelpURL;
            m_eStatus = eStatusType.ERRORS;
        }

        // PURPOSE: Determine success or failure of whatever function set the object
        // PARAMS-- None
        // RETURNS: True if the operation succeeded, false if otherwise
        public bool Success()
        {
            // The one case where we return a "true" is if we *have* no errors
            return (m_eStatus == eStatusType.SUCCESS);
        } // rageStatus::Success

        // PURPOSE: Allow display or overriding of error string
        // PARAMS-- None
        // RETURNS: Returns the current error string that describes the error encountered if any
        public string GetErrorString()
        {
            // Returns "" for a successful status built with the parameterless constructor.
            return m_strErrorMessage;
        }

        // PURPOSE: Allow disply or overriding of the error help URL
        // PARAMS-- None
        // RETURNS: Returns the current error URL for help
        public string GetErrorHelpUrl()
        {
            // Returns "" unless the two-argument constructor supplied a link.
            return this.m_strErrorHelpURL;
        }

        /// <summary>
        /// Allow display or override of the error string.
        /// </summary>
        public string ErrorString
        {
            // Same value that GetErrorString returns.
            get 
            {
                return m_strErrorMessage;
            }
            
            // Setting a message can turn success into failure, but setting "" never turns failure
            // back into success.
            set 
            {
                // A null value is stored as is and does not mark an error, because null is not
                // equal to "".
                m_strErrorMessage = value;
                // Only a non-empty message changes the state.
                if(m_strErrorMessage != "")
                {
                    // The state moves one way only; no member resets it to success.
                    m_eStatus = rageStatus.eStatusType.ERRORS;
                }
            }
        }

        // Memebrs
        private string m_strErrorMessage;
        /// <summary>
        /// Left as "" unless the two-argument constructor sets it.
        /// </summary>
        private string m_strErrorHelpURL;
        /// <summary>
        /// ErrorString's setter is the only member that changes this after construction.
        /// </summary>
        private eStatusType m_eStatus;
    }
}
