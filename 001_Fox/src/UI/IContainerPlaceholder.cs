/*
 * A placeholder shown in a container with a label and optional animation; Hide receives an Action.
 */
using System;
using UnityEngine;

namespace Fox.UI
{
    public interface IContainerPlaceholder
    {
        GameObject GameObject { get; }

        bool AnimateWhenHiding { get; }

        void Show(string label, bool animate);

        void Hide(Action action);
    }
}
