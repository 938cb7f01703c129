/*
 * Provides diagnostic routes: /test answers 200 OK as a liveness check, and /collect forces a full
 * garbage collection before answering 200.
 */
using System;
using Nancy;
using Nancy.ModelBinding;
using System.Security.Principal;
using CALLAREL.PhotoTag.Dto;

namespace CALLAREL.PhotoTag.WebSite.Modules
{
    public class TestModule : NancyModule
    {
        public TestModule()
        {
            Get["/test"] = _ =>
            {
                return HttpStatusCode.OK;
            };

            Get["/collect"] = _ =>
            {
                GC.Collect();
                return HttpStatusCode.OK;
            };
        }
    }
}
