/*
 * Interface for objects that supply a sequence of JalvirelAction instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Jalvirel
{
    public interface IActionOriginator
    {
        IEnumerable<JalvirelAction> GetActions();
    }
}
