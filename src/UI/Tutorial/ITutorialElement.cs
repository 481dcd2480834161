/*
 * Returns the GameObject a tutorial points at for a given element identifier.
 */
using UnityEngine;

namespace VeldeFen.Highwater.UI.Tutorial
{
    public interface ITutorialElement
    {
        GameObject GetTutorialTarget(TutorialData.TutorialElementIdentifier identifier);
    }
}
