namespace WelmeVio.BA.WebServices.Incidents
{
    /// <summary>
    /// What an incident records: a support request (<see cref="RequestIncidentData"/>) or an
    /// exception chain (<see cref="ExceptionIncidentData"/>).
    /// </summary>
    public interface IIncidentData
    {
    }
}
