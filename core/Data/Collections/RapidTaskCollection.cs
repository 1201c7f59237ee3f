/*
 * Names a plain list of tasks; it adds nothing to List.
 */
using System.Collections.Generic;
using MelraDex.Core.Data.Entities;

namespace MelraDex.Core.Data.Collections
{
    public class RapidTaskCollection : List<RapidTask>
    {
    }
}
