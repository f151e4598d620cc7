using BusinessObjects.BusinessObjects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DallaVik.Controllers
{
    /// <summary>
    /// General Person API handler class
    /// </summary>
    [AllowAnonymous]
    [ApiController]
    [Route("/api/[controller]")]
    public class PersonController : BaseController
    {
        /// <summary>
        /// Registers a user account to the API
        /// </summary>
        /// <param name="userModel">The user details</param>
        /// <returns>Indicates the state of the response (HTTP 200 success, 400 invalid model)</returns>
        [HttpPost]
        [Route("[action]")]
        public ActionResult Register(Person userModel)
        {
            // Check that the incoming model is valid (as per the view model spec)
            if (!ModelState.IsValid)
            {
                // Passing ModelState sends the per-field validation errors in the 400 body.
                return BadRequest(ModelState);
            }

            // Valid input is answered with an empty 200.
            return Ok();
        }
    }
}
