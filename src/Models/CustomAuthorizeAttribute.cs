/*
 * Built on MVC's AuthorizeAttribute, but OnAuthorization replaces the base check outright, so only
 * the role cookie written by Login counts. Placing the nested AllowAnonymousCustomAttribute on an
 * action lets that action skip the gate.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;

namespace TheChefDay.Models
{
    // Lets in only a request whose "role" cookie is one of the given roles; others go to Account/Login
    public class CustomAuthorizeAttribute : AuthorizeAttribute
    {
        private readonly string[] allowedRoles;

        public CustomAuthorizeAttribute(params string[] roles)
        {
            allowedRoles = roles;
        }

        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            if (filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousCustomAttribute), true))
            {
                return;
            }
            var role = filterContext.HttpContext.Request.Cookies["role"];
            // Contains compares ordinally, so "chef" does not match "Chef". With no roles given,
            // every unmarked action is turned away.
            if (role == null || !allowedRoles.Contains(role.Value))
            {
                filterContext.Result = new RedirectToRouteResult(new RouteValueDictionary(new { controller = "Account", action = "Login" }));
            }
        }

        [AttributeUsage(AttributeTargets.Method)]
        public class AllowAnonymousCustomAttribute : Attribute
        {
        }
    }
}
