namespace WrenchSrvShared
{
    /// <summary>
    /// Enumerations shared by the server and its business logic
    /// </summary>
    public class CEnum
    {
        #region Enums
        /// <summary>
        /// Return code of a business operation
        /// </summary>
        public enum ReturnCode : int
        {
            SUCCESS = 1,
            FAILED = -1
        }

        /// <summary>
        /// Kind of document, found by the table that holds it
        /// </summary>
        public enum DocumentType
        {
            DOCUMENT,
            ADDENDUM,
            DOC_SERIES,
            MAILAttachment,
            PLOTSPECIAL,
            USERDOCUMENT,
            INVALID
        }

        /// <summary>
        /// What the value given to a genealogy look-up is: 1 a Geno Object, 2 a Geno Key
        /// </summary>
        public enum GenoSpecifier : int
        {
            GENO_OBJECT = 1,
            GENO_KEY = 2
        }
        #endregion
    }
}
