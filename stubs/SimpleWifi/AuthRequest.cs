// Stand-in for SimpleWifi's AuthRequest, which is not available here: the password offered to
// an access point.
namespace SimpleWifi
{
    public class AuthRequest
    {
        public AuthRequest(AccessPoint accessPoint)
        {
        }

        public string Password { get; set; }
    }
}
