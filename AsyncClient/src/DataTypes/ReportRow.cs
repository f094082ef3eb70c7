namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// One row of a status report (UGStatusInfoEx.Report).
    /// </summary>
    public class ReportRow
    {
    }
}
