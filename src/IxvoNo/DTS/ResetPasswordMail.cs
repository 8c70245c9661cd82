namespace IxvoNo.DTS
{
    /// <summary>The texts of the mail that carries a password reset code; the server puts the code between the two body texts.</summary>
    public struct ResetPasswordMail
    {
        public string userEMail;
        public string sender;
        public string subject;
        public string bodyTextBefore;
        public string bodyTextAfter;
    }
}
