/*
 * Maps a request route to a redirect target; the obsolete Path property reads and writes Route.
 */
using System;

namespace zalnera.AppHost.Options
{
    public class RouteRedirection
    {
        public string Route { get; set; }

        [Obsolete("Use Route instead")]
        public string Path
        {
            get => Route;
            set => Route = value;
        }
        public string RedirectTo { get; set; }
    }
}
