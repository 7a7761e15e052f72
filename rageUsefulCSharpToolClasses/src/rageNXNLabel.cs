namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// One label found in the History of an alienbrain item: its name, when and by whom it was
    /// set, and its comment, as rageNXN.GetLabels reads them from the namespace.
    /// </summary>
    public class rageNXNLabel
    {
        private string m_strName;
        private string m_strDate;
        private string m_strUser;
        private string m_strComment;

        public rageNXNLabel(string strName, string strDate, string strUser, string strComment)
        {
            m_strName = strName;
            m_strDate = strDate;
            m_strUser = strUser;
            m_strComment = strComment;
        }

        public string Name
        {
            get { return m_strName; }
        }

        public string Date
        {
            get { return m_strDate; }
        }

        public string User
        {
            get { return m_strUser; }
        }

        public string Comment
        {
            get { return m_strComment; }
        }
    }
}
