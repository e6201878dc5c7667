/*
 * Flattens an activity tree depth-first into a caller-supplied list of API models, tagging each
 * mapped child with its parent's id; the root itself is never added.
 */
namespace WelmeVio.BA.WebAPI.Controllers {
  using System.Collections.Generic;
  using System.Web.Http;

  using WelmeVio.Activities;
  using WelmeVio.BA.WebAPI.Models;

  public abstract class ApiControllerWithHierarchy : ApiController {
    protected void GetFlattenedActivityHierarchy(WelmeVio.Activities.Activity baActivity, IList<Models.Activity> flattenedList, System.Web.Http.Routing.UrlHelper Url) {
      // Non-collection activities are leaves and add nothing; each child is appended before its
      // own descendants.
      if (!(baActivity is ActivityCollection childActivities)) {
        return;
      }

      foreach (WelmeVio.Activities.Activity childActivity in childActivities) {
        Models.Activity currentActivity = MapperHelper.Map<Models.Activity>(childActivity, Url);

        currentActivity.ParentActivityId = ActivityHelper.Id(baActivity);
        flattenedList.Add(currentActivity);

        GetFlattenedActivityHierarchy(childActivity, flattenedList, Url);
      }
    }
  }
}
