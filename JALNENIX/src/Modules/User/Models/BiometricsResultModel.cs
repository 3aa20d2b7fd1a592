/*
 * Carries one biometric result: an identifier, a description, and a numeric status with its
 * display text.
 */
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.Models
{
    public class BiometricsResultModel : IBiometricResult
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
        public string StatusText { get; set; }
    }
}
