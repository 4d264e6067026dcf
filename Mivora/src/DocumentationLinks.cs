/*
 * Builds documentation URLs: enterprise or experimental builds link straight to the documentation
 * site, while other builds go through redirect pages whose full URL comes from the caller's
 * buildRedirectUrl callback.
 */
using System;

namespace Mivora;

internal static class DocumentationLinks
{
    internal const string SiteBaseUrl = "https://www.product-docs.example";
    internal const string ManualPath = "/soltanix-v3-manual/";
    internal const string WorkflowsPath = "/soltanix-v3-manual/workflows.html";
    internal const string ManualRedirectPath = "/redirect/manual.php";
    internal const string WorkflowsRedirectPath = "/redirect/workflows.php";

    internal static string ManualUrl(bool enterprise, bool experimental, Func<string, string> buildRedirectUrl)
    {
        // The result is meant to take an anchor from HelpUrl: the direct form ends in '#', so the
        // anchor becomes a fragment, and the redirect form ends in '&c=', so it becomes a query
        // value.
        return enterprise || experimental ? SiteBaseUrl + ManualPath + "#" : buildRedirectUrl(ManualRedirectPath) + "&c=";
    }

    internal static string WorkflowsUrl(bool enterprise, bool experimental, Func<string, string> buildRedirectUrl)
    {
        return enterprise || experimental ? SiteBaseUrl + WorkflowsPath : buildRedirectUrl(WorkflowsRedirectPath);
    }

    internal static string HelpUrl(string manualUrl, string anchor, string subCategory)
    {
        // Components in the Experimental subcategory get the site root, and the anchor is ignored.
        return subCategory == "Experimental" ? SiteBaseUrl + "/" : manualUrl + anchor;
    }
}
