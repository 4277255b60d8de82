/*
 * Builds prop sets for a PropsContainer from this object's children. Each child whose name starts
 * with "Random" becomes one array of its own children, and the child named "Mandatory" is passed
 * separately. FillContainer stores the sets and hides them. Show reveals them later, first hiding
 * the editor copy when the game is not playing.
 */
using System.Linq;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class LeafPropsContainer : MonoBehaviour
    {
        [SerializeField]
        private PropsContainer _props = PropsContainer.Create("LeafPropsContainer");
        
        public void Show()
        {
            if (!Application.isPlaying)
            {
                _props.HideInEditor();
            }
            
            _props.Show();
        }
        
        public void FillContainer()
        {
            var randomProps = new System.Collections.Generic.List<PropsContainer.GameObjectArray>();

            foreach (Transform child in transform)
            {
                if (child.name.StartsWith("Random"))
                {
                    randomProps.Add(new PropsContainer.GameObjectArray
                    {
                        gameObjects = child.Cast<Transform>()
                            .Select(grandChild => grandChild.gameObject)
                            .ToArray()
                    });
                }
            }
            
            // This needs a direct child named "Mandatory": Find returns null otherwise, and
            // reading gameObject from null throws.
            _props.StoreObjects(gameObject, randomProps, transform.Find("Mandatory").gameObject);
            _props.Hide();
            _props.HideInEditor();
        }
    }
}
