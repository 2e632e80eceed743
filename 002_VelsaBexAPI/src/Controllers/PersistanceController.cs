/*
 * Serves the application settings over api/Setting: GET returns the current settings, and POST
 * merges a posted settings object into the current ones and persists the result. Text fields are
 * copied as given. The numeric fields and the restart time are copied only when null or matching
 * their pattern, so a malformed value keeps its current setting instead of failing the request.
 * The merged object is saved and then handed to Constants, so later reads see it.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using VelsaBex.API.Tools;
using System.Text.RegularExpressions;

namespace VelsaBex.API.Controllers
{
    [Route("api/Setting")]
    public class PersistanceController : ControllerBase
    {
        public AppSettings _appSettings = new AppSettings();

        [Route("")]
        [HttpGet]
        public AppSettings Get()
        {
            return Constants.GetAppSettings();
        }

        [Route("")]
        [HttpPost]
        public ActionResult Post([FromBody] AppSettings appSettings)
        {
            // A missing or unparsable body binds to null and gets 400 before any setting changes.
            if (appSettings == null) return BadRequest("Invalid input.");

            _appSettings = Constants.GetAppSettings();  // Start from the current settings. In case user inputs invalid values when updating, then use the current setting.
            _appSettings.ServerName = appSettings.ServerName;
            _appSettings.ServerType = appSettings.ServerType;
            _appSettings.QueueName = appSettings.QueueName;

            // Only all-digit strings pass, so "5" is taken while "-5", "5.0" or " 5" keep the
            // current value; null passes and clears the field. Each match has a two-second
            // timeout, past which Regex throws.
            if (appSettings.SessionCount == null || Regex.IsMatch(appSettings.SessionCount, @"^\d+$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                _appSettings.SessionCount = appSettings.SessionCount;
            }

            _appSettings.StartUpArg = appSettings.StartUpArg;
            _appSettings.ExecFile = appSettings.ExecFile;

            if (appSettings.MaxFailedJobs == null || Regex.IsMatch(appSettings.MaxFailedJobs, @"^\d+$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                _appSettings.MaxFailedJobs = appSettings.MaxFailedJobs;
            }

            if (appSettings.StartupTime == null || Regex.IsMatch(appSettings.StartupTime, @"^\d+$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                _appSettings.StartupTime = appSettings.StartupTime;
            }

            // Accepts H:MM or HH:MM on a 24-hour clock: "7:05" and "23:59" pass, while "24:00" and
            // "7:5" keep the current value.
            if (appSettings.RestartTime == null || Regex.IsMatch(appSettings.RestartTime, @"^([01]?[0-9]|2[0-3]):[0-5][0-9]$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                _appSettings.RestartTime = appSettings.RestartTime;
            }

            if (appSettings.MaxDarkTime == null || Regex.IsMatch(appSettings.MaxDarkTime, @"^\d+$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                _appSettings.MaxDarkTime = appSettings.MaxDarkTime;
            }

            if (appSettings.RefreshInterval == null || Regex.IsMatch(appSettings.RefreshInterval, @"^\d+$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                _appSettings.RefreshInterval = appSettings.RefreshInterval;
            }

            // Saving comes before publishing, so a save that throws leaves Constants on the old
            // settings.
            _appSettings.SaveSettings(_appSettings);

            // Publish the saved settings so later reads through Constants see them.
            Constants.SetAppSettings(_appSettings);

            return Ok(_appSettings);
        }
    }
}
