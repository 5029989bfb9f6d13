namespace LicensingCommon
{
    public class UserRole
    {
        public int ProviderId { get; set; }

        public RoleEnum Role { get; set; }
    }
}
