/*
 * Login credentials: UserName is required by validation, and Password defaults to an empty string.
 */
using System.ComponentModel.DataAnnotations;

namespace BusinessObjects.BusinessObjects
{
    public class LoginInfo
    {
        [Required]
        public string UserName { get; set; }
        public string Password { get; set; } = "";
    }
}
