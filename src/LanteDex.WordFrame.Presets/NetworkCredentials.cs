using System;

namespace LanteDex.WordFrame.Presets
{
    /// <summary>
    /// Contains information about network credentials to locating a file or backup media.
    /// </summary>
    [Serializable]
    public class NetworkCredentials
    {
        /// <summary>
        /// Gets or sets the username 
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password 
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the Domain 
        /// </summary>
        public string Domain { get; set; }
    }
}
