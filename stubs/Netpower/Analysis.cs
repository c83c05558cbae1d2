/*
 * Stand-in for the maker's analytics library (Netpower.Analysis); no analytics service is reached.
 * It keeps the app options it was started with and the params handlers, and BuildParams applies the
 * handlers the way the real library does before it sends an event.
 */
using Netpower.Analysis.Models;
using System;
using System.Collections.Generic;

namespace Netpower.Analysis
{
    public class AnalysisManager
    {
        public static AnalysisManager Instance { get; } = new AnalysisManager();

        public AnalysisBuilder Builder { get; private set; } = new AnalysisBuilder();

        /// <summary>
        /// Starts analytics for this PC; a later call starts it anew with no handlers.
        /// </summary>
        public AnalysisBuilder InitByLocalPC(AnalysisApiConfig apiConfig, AnalysisAppOptions appOptions)
        {
            Builder = new AnalysisBuilder { ApiConfig = apiConfig, AppOptions = appOptions };
            return Builder;
        }
    }

    public class AnalysisBuilder
    {
        private readonly List<Action<AnalysisParamsOptions>> _paramsHandlers = new List<Action<AnalysisParamsOptions>>();

        public AnalysisApiConfig ApiConfig { get; internal set; }

        public AnalysisAppOptions AppOptions { get; internal set; }

        public AnalysisBuilder UseParamsHandler(Action<AnalysisParamsOptions> handler)
        {
            _paramsHandlers.Add(handler);
            return this;
        }

        /// <summary>
        /// The params an event would carry: every handler applied in the order it was added.
        /// </summary>
        public AnalysisParamsOptions BuildParams()
        {
            var options = new AnalysisParamsOptions();
            foreach (var handler in _paramsHandlers)
                handler(options);
            return options;
        }
    }
}
