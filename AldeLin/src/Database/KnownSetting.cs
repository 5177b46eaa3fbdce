namespace AldeLin.Database
{
    /// <summary>
    /// Setting names that the code reads and writes by a fixed name.
    /// </summary>
    public static class KnownSetting
    {
        /// <summary>
        /// The date of the last questionnaire check, in the app database.
        /// </summary>
        public const string QuestionnaireCheckDate = "QuestionnaireCheckDate";
    }
}
