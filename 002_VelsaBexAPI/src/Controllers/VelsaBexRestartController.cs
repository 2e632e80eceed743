/*
 * Controls the server as a whole over api/Server: report whether it is marked as running, restart
 * it, and switch its running flag on or off through AppCore. The status read loads running
 * settings fresh rather than relying on what the constructor pushed into AppCore.
 */
using VelsaBex.API.Tools;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace VelsaBex.API.Controllers
{
    [Route("api/Server")]
    public class VelsaBexRestartController : ControllerBase
    {
        private AppCore appCore;
        public RunningSettings _runSettings = new RunningSettings();

        /// <summary>
        /// This runs per request, so AppCore's running settings are reloaded before every action.
        /// </summary>
        public VelsaBexRestartController(AppCore appCore)
        {
            this.appCore = appCore;
            appCore.runSettings = _runSettings.LoadSettings();
        }
               
        [Route("Status")]
        [HttpGet]
        public ActionResult Get()
        {
            _runSettings = _runSettings.LoadSettings();
            return Ok(_runSettings.isRunning);
        }

        [Route("Restart")]
        [HttpPost]
        public ActionResult PostRestart()
        {
            appCore.RestartServer();
            return Ok();
        }

        [Route("Stop")]
        [HttpPost]
        public ActionResult PostStop([FromBody] StopServer product)
        {
            // Only a non-null body is required. Its fields are not read, and the route fixes the
            // flag passed on.
            if (product == null) return BadRequest("Invalid input.");
            bool isRunning = false;
            appCore.UpdateServerAction(isRunning);
            return Ok();
        }

        [Route("Start")]
        [HttpPost]
        public ActionResult PostStart([FromBody] StartServer product)
        {
            if (product == null) return BadRequest("Invalid input.");
            bool isRunning = true;
            appCore.UpdateServerAction(isRunning);
            return Ok();
        }
    }
}
