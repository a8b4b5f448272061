/*
 * Wraps SMO logins as checkable rows. ServerLoginCollection keeps only the logins its name filter
 * lets through, and each kept login starts out unchecked.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Smo;

namespace RaltaRa.AGSync.Library
{
    class ServerLogin
    {
        Login _login;
        
        bool _isChecked = false;
        
        public ServerLogin(Login l)
        {
            _login = l;
        }

        public Login Login { get { return _login; } }
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; }  }

        public string LoginName { get { return this._login.Name; } }
        public string LastModified { get { return _login.DateLastModified.ToString("G"); } }
        public bool IsDisabled { get { return _login.IsDisabled; } }
    }

    class ServerLoginCollection : List<ServerLogin>
    {
        public ServerLoginCollection(LoginCollection logins)
        {
            foreach (Login login in logins)
            {
                // Skips logins whose names start with "##", "NT SERVICE" or "NT AUTHORITY", and
                // the login named exactly "sa". These comparisons are case-sensitive, so a login
                // named "SA" is kept.
                if (login.Name.StartsWith("##") || login.Name == "sa" || login.Name.StartsWith("NT SERVICE") || login.Name.StartsWith("NT AUTHORITY")) continue;
                this.Add(new ServerLogin(login));
            }
        }
    }
}
