namespace JALNENIX.Interfaces
{
    /// <summary>
    /// One check of a photo: Id is a text key, Status 0 pass, 1 warning, 2 fail.
    /// </summary>
    public interface IBiometricResult
    {
        string Id { get; set; }
        string Description { get; set; }
        int Status { get; set; }
        string StatusText { get; set; }
    }
}
