namespace CALLAREL.PhotoTag.WebSite.Models
{
    /// <summary>
    /// Form data bound by the login post.
    /// </summary>
    public class LoginParams
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }

    /// <summary>
    /// Which external sign-in providers the login page offers.
    /// </summary>
    public class OtherLoginOptions
    {
        public bool FaceBook { get; set; }

        public bool Google { get; set; }

        public bool Twitter { get; set; }

        public bool Live { get; set; }
    }
}
