/*
 * Holds fixed text and settings shared across the program: two mail body templates, database
 * connection strings, mail account settings and web API request templates. Every member is a
 * const, so its value is copied into each calling assembly at build time. Changing one therefore
 * requires rebuilding the callers as well.
 */
namespace FileHolder
{
    using System.Reflection;

    [Obfuscation]
    public static class ConstantStrings
    {
		/// <summary>
		/// Used as a format string: its single {0} slot takes the thread address, and the leading
		/// \n starts the text on a new line.
		/// </summary>
		public const string BugMailText = "\nThank you for reporting a bug found in Unpack Monitor\nI constantly try to make the application better, and I appreciate every helping hand.\nI've created a thread on the bug forum, where you can read the answers and comment on this bug.\nThe thread link is: {0} \nI'll look over the issue, and comment the thread.\n\n// Sam Porter";

		public const string FeatureMailText = "\nThank you for requesting a feature for Unpack Monitor\nI constantly try to make the application better, and I appreciate every helping hand.\nI've created a thread on the feature forum, where you can read the answers and comment on this feature.\nThe thread link is: {0} \nI'll look over the issue, and comment the thread.\n\n// Sam Porter";

        public const string ConnectionString = "Data Source=db.vendor.example;Initial Catalog=umstats_db;Persist Security Info=True;User ID=umstats_user;Password=<DB_PASSWORD>;";
        public const string ForumConnectionString = "Data Source=db.vendor.example;Initial Catalog=unpackforum_db;Persist Security Info=True;User ID=umforum_user;Password=<FORUM_DB_PASSWORD>;";
        public const string MailAccount = "application+vendor.example";
        public const string MailSenderAccount = "application@vendor.example";
        public const string MailPassword = "<MAIL_PASSWORD>";
        public const string SMTP = "mail.vendor.example";
        public const int SMTPPort = 26;
        /// <summary>
        /// The BugInsert templates take numbered slots filled in order by string.Format.
        /// BugInsertPost needs eight arguments (0 to 7) and BugInsertTopic needs six (0 to 5).
        /// Values are inserted exactly as given, so a value containing query characters such as
        /// &amp; must be escaped before formatting or it would split the query. The last two
        /// templates have no slots, and all four ask for XML output.
        /// </summary>
        public const string BugInsertPost = "http://api.vendor.example/UnpackMonitor/api/index.php?method=forum.InsertNewBugPost&topicid={0}&forumid={1}&posterid={2}&posterip={3}&posttime={4}&postusername={5}&postsubject={6}&posttext={7}&output=xml";
        public const string BugInsertTopic = "http://api.vendor.example/UnpackMonitor/api/index.php?method=forum.InsertNewBugTopic&topictitle={0}&topicposter={1}&topictime={2}&topicfirstpostid={3}&topicfirstpostername={4}&forumid={5}&output=xml";
        public const string BugLastTopicId = "http://api.vendor.example/UnpackMonitor/api/index.php?method=forum.GetLastestTopicId&output=xml";
        public const string BugLastPostId = "http://api.vendor.example/UnpackMonitor/api/index.php?method=forum.GetLastestPostId&output=xml";
	}
}
