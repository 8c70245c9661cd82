namespace IxvoNo.DTS.Enums
{
    public enum AccessLevel : byte
    {
        NotSet = 0,
        User = 1,
        Manager = 2,
        StoreManager = 3,
        RegionalManager = 4,
        TeamLead = 5,
        Admin = 10,
        Founder = 20,
        SuperAdmin = 30,
        LansatoCollaborator = 31,

        // the spellings that the legacy forms use for the same levels
        Undefined = NotSet,
        Unknown = NotSet,
        Administrator = Admin,
        ChiefAdministrator = SuperAdmin,
    }
}
