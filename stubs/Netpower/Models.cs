/*
 * Stand-in for the maker's analytics and app models (Netpower.Analysis.Models, Netpower.Models.App).
 */
using System.Collections.Generic;

namespace Netpower.Analysis.Models
{
    public class AnalysisApiConfig
    {
    }

    public class AnalysisAppOptions
    {
        public string AppVersion { get; set; }
        public string Package { get; set; }
        public Netpower.Models.App.PublishPlatform Platform { get; set; }
        public long FirstInstall { get; set; }
        public long FirstLaunch { get; set; }
        public long LastUpdate { get; set; }
    }

    public class AnalysisParamsOptions
    {
        public AnalysisParams Params { get; } = new AnalysisParams();
    }

    public class AnalysisParams
    {
        public Dictionary<string, string> UserInfo { get; } = new Dictionary<string, string>();
    }
}

namespace Netpower.Models.App
{
    public enum PublishPlatform
    {
        COM_WIN7,
    }
}
