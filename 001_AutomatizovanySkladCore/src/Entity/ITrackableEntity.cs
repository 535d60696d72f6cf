/*
 * Creation and last-change timestamps with creator and editor ids for tracked entities.
 */
using System;

namespace AutomatizovanySklad.Core.Entity
{
    public interface ITrackableEntity
    {
        DateTime DatumVytvoreni { get; set; }

        int VytvorilId { get; set; }

        DateTime? DatumUpravy { get; set; }

        int UpravilId { get; set; }
    }
}
