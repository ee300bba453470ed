/*
 * Index passes the id route value to its default view through ViewBag.SN.
 */
using Activity.Service;
using System;
using System.Web.Mvc;

namespace Reading_Play_Lecture_2016.Controllers
{
    public class QRCodeController : Controller
    {
        public ActionResult Index(string id)
        {
            ViewBag.SN = id;
            return View();
        }
    }
}
