/*
 * Gives the tests an HttpContextBase whose request is fixed except for its posted form and the
 * path that routing reads. Only Request and the members shown are overridden; the rest keep the
 * base classes' NotImplementedException.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace Nop.Plugin.Payments.ZalvaBex.Tests
{
    /// <summary>
    /// A request to http://shop.test/ from 10.0.0.7: its posted form and the path that routes see.
    /// </summary>
    public class FakeHttpContext : HttpContextBase
    {
        private readonly FakeRequest _request = new FakeRequest();

        public override HttpRequestBase Request => _request;

        public NameValueCollection Form => _request.Form;

        public string Path
        {
            set { _request.AppRelativePath = value; }
        }

        private class FakeRequest : HttpRequestBase
        {
            private readonly NameValueCollection _form = new NameValueCollection();
            public string AppRelativePath = "~/";

            public override NameValueCollection Form => _form;
            /// <summary>
            /// The plug-in reads the client address from here and sends it as udf1.
            /// </summary>
            public override NameValueCollection ServerVariables => new NameValueCollection { { "REMOTE_ADDR", "10.0.0.7" } };
            public override Uri Url => new Uri("http://shop.test/");
            public override string ApplicationPath => "/";
            /// <summary>
            /// Routing reads the path as this value without its first two characters, plus
            /// PathInfo, so a value set through Path must start with "~/".
            /// </summary>
            public override string AppRelativeCurrentExecutionFilePath => AppRelativePath;
            public override string PathInfo => "";
        }
    }
}
