/*
 * Renders the link button to home_win only when the Default license factory's Option checker
 * reports the Windows option; otherwise the tag outputs an empty string. A fresh checker is
 * created and initialised on every render before CheckOption is called.
 */
using System.Security.Principal;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.license;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "LinkWindows")]
    public class LinkWindowsHelper : ws.view.tag.ITagHelper
    {
        #region ITagHelper メンバ

        object ws.view.tag.ITagHelper.Process(object obj)
        {
            string script = "";

            LicenseCheckerFactory f = LicenseCheckerFactory.newFactory("Default");
            LicenseChecker checker = f.CreateChecker("Option");
            checker.Initialize();
            bool option = checker.CheckOption("Windows");

            if (option == true)
            {
                script = "<a class=\"button button2\" href=\"home_win\" role=\"button\">　Windows版　 &raquo;</a>";
            }

            return script;
        }

        #endregion
    }
}
