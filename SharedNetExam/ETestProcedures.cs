namespace SharedNetExam.Legacy
{
    /// <summary>How a test is run (TestSettingsBase.TestProcedure); its values are set by the exam side.</summary>
    public enum ETestProcedures { }
}
