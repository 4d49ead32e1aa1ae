/*
 * Answers the Index action with its default view and no model.
 */
using System.Web.Mvc;

public class HomeController : Controller
{
    public ActionResult Index()
    {
        return View();
    }
}
