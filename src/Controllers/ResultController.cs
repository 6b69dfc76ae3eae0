/*
 * Serves the page for listing, editing, adding and removing results. Every action ends by loading
 * the full result list into ViewData["results"] and rendering the Save view, and the result
 * service does the storage work.
 */
using ChartApplication.Models;
using ChartApplication.Services;
using System.Web.Mvc;

namespace ChartApplication.Controllers
{    
    public class ResultController : Controller
    {
        private readonly IResultService _resultService;

        public ResultController()
        {
            _resultService = new TheService().ResultService;
        }

        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public ActionResult Save(string id)
        {
            ResultModel result = null;
            // An id in the URL loads that result to prefill the form; without one, the form is
            // shown empty.
            if(!string.IsNullOrEmpty(id))
            {
                result = _resultService.GetResult(id);
            }

            var results = _resultService.GetResults();

            ViewData["results"] = results;

            return View("Save", result);
        }
        [HttpPost]
        public ActionResult Save(ResultModel result)
        {
            // Only a model passing the Required checks is saved, which inserts a new ID or updates
            // an existing one's GPA.
            if (ModelState.IsValid)
            {
                if (result != null)
                {
                    _resultService.SaveResult(result);
                }
            }
            else
            {
                ModelState.AddModelError("","Invlid");
            }
            var results = _resultService.GetResults();

            ViewData["results"] = results;
            return View();
        }
        /// <summary>
        /// Requires a matching anti-forgery token; an empty id skips removal but still re-renders
        /// the list.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Remove(string id)
        {
            if(!string.IsNullOrEmpty(id))
            _resultService.RemoveResult(id);
            var results = _resultService.GetResults();

            ViewData["results"] = results;

            return View("Save");
        }
    }
}
