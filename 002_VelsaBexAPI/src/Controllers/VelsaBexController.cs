/*
 * Exposes the Revit and AutoCAD sessions over api/Session: list all of them or those with one
 * status, start new sessions, and terminate matching ones. Each call goes through the injected
 * AppCore, whose running settings the constructor reloads before any action runs. Termination
 * first refreshes ProcessCache from a live scan, so AppCore works on current processes.
 */
using VelsaBex.API.Tools;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace VelsaBex.API.Controllers
{
    [Route("api/Session")]
    public class VelsaBexController : ControllerBase
    {
        public AppCore appCore;
        public List<AutoDeskProcess> products = new List<AutoDeskProcess>();
        public RunningSettings _runSettings = new RunningSettings();
        public AppSettings appSettings = new AppSettings();

        /// <summary>
        /// ASP.NET Core builds a controller per request, so running settings are reloaded into the
        /// injected AppCore on every call to this route.
        /// </summary>
        public VelsaBexController(AppCore appCore)
        {
            this.appCore = appCore;
            appCore.runSettings = _runSettings.LoadSettings();
        }

        [Route("")]
        [HttpGet]
        public IEnumerable<AutoDeskProcess> Get()
        {
            products = appCore.GetADProcesses(true);
            return products;
        }

        /// <summary>
        /// The id segment is a status name, not a process id.
        /// </summary>
        [Route("{id}")]
        [HttpGet]
        public IEnumerable<AutoDeskProcess> Get(string id)
        {
            products = appCore.GetADProcessesByStatusFromApi(id);
            return products;
        }

        [Route("Start")]
        [HttpPost]
        public ActionResult Post([FromBody] AutoDeskProcessStart product)
        {
            // Only 1 to 3 sessions are accepted, so 0 or 4 gets 400. Launch errors are logged and
            // returned as a 500 carrying the exception message.
            if (product == null || product.SessionCount <= 0 || product.SessionCount > 3) return BadRequest("Invalid input.");

            try
            {
                var sessionCount = product.SessionCount;
                appCore.StartProcesess(sessionCount);
                return Ok();
            }
            catch (Exception ex)
            {
                appCore.appLogger.LogError(ex.Message);
                return StatusCode(500, ex.Message);
            }
        }

        [Route("Terminate")]
        [HttpPost]
        public ActionResult PostTerminate([FromBody] AutoDeskProcessTerminate product)
        {
            if (product == null) return BadRequest("Invalid input.");
            products = ProcessTools.GetAutoDeskProcesses();
            ProcessCache.Update(products);
            var processes = appCore.EndProcess(products, product);

            // 404 means no running process matched the terminate filter, or AppCore returned null.
            if (processes == null || processes.Count == 0)
            {
                return NotFound();
            }
            else
                return Ok();
        }
    }
}
