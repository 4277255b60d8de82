/*
 * Bends a TextMeshPro text along an animation curve by moving and rotating each visible
 * character's quad. Start clamps the curve's wrap modes and, in play mode, registers RebuildText
 * for layout changes and runs it once after the first frame ends. OnEnable arms a one-shot rebuild
 * that Update performs, including in edit mode. RebuildText regenerates the mesh, then for each
 * character shifts its quad so the baseline midpoint is the pivot, raises and rotates it from the
 * curve, shifts it back and uploads the vertices.
 */
using System.Collections;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    [ExecuteInEditMode]
    public class WarpTextExample : MonoBehaviour
    {
        [UsedImplicitly, SerializeField]
        private AnimationCurve _vertexCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 2), new Keyframe(0.5f, 0), new Keyframe(0.75f, 2), new Keyframe(1, 0));

        [UsedImplicitly, SerializeField] private float _curveScale;
        [UsedImplicitly, SerializeField] private TMP_Text _textComponent;

        private bool _canUpdate;

        [UsedImplicitly]
        private IEnumerator Start()
        {
            // Clamping holds Evaluate at the end values for inputs past 0 or 1, which the x0 +
            // 0.0001 sample exceeds for the rightmost character.
            _vertexCurve.preWrapMode = WrapMode.ClampForever;
            _vertexCurve.postWrapMode = WrapMode.ClampForever;

            // In edit mode only the wrap modes are set, and rebuilding is left to Update.
            if (!Application.isPlaying)
                yield break;
            _textComponent.RegisterDirtyLayoutCallback(RebuildText);

            // Yield for one frame to allow the initial text layout to complete.
            yield return new WaitForEndOfFrame();

            RebuildText();
        }

        private void OnEnable()
        {
            // Arms a single rebuild; RebuildText clears the flag only after a full pass, so its
            // early returns leave it set and Update tries again each frame.
            _canUpdate = true;
        }

        [UsedImplicitly]
        private void Update()
        {
            if (_canUpdate)
                RebuildText();
        }

        private void RebuildText()
        {
            if (_textComponent == null)
                return;

            // Regenerates unwarped geometry first, so each pass bends fresh vertices instead of
            // adding to the previous warp.
            _textComponent.ForceMeshUpdate();

            var textInfo = _textComponent.textInfo;
            int characterCount = textInfo.characterCount;

            if (characterCount == 0)
                return;


            float boundsMinX = _textComponent.bounds.min.x;
            float boundsMaxX =_textComponent.bounds.max.x;

            for (int i = 0; i < characterCount; i++)
            {
                // Characters that are not visible, such as spaces, have no quad to move.
                if (!textInfo.characterInfo[i].isVisible)
                    continue;

                int vertexIndex = textInfo.characterInfo[i].vertexIndex;
                int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
                var sourceVertices = textInfo.meshInfo[materialIndex].vertices;

                // Compute the baseline mid point for each character
                Vector3 offsetToMidBaseline =
                    new Vector2((sourceVertices[vertexIndex + 0].x + sourceVertices[vertexIndex + 2].x) / 2, textInfo.characterInfo[i].baseLine);
                // Apply offset to adjust our pivot point.
                sourceVertices[vertexIndex + 0] += -offsetToMidBaseline;
                sourceVertices[vertexIndex + 1] += -offsetToMidBaseline;
                sourceVertices[vertexIndex + 2] += -offsetToMidBaseline;
                sourceVertices[vertexIndex + 3] += -offsetToMidBaseline;

                // Compute the angle of rotation for each character based on the animation curve
                float x0 = (offsetToMidBaseline.x - boundsMinX) / (boundsMaxX - boundsMinX); // Character's position relative to the bounds of the mesh.
                // x1 is a nearby sample used to take the curve's local slope; with bounds from
                // -100 to 100 and a midpoint at 0, x0 is 0.5 and the default curve gives y0 = 0
                // there.
                float x1 = x0 + 0.0001f;
                float y0 = _vertexCurve.Evaluate(x0) * _curveScale;
                float y1 = _vertexCurve.Evaluate(x1) * _curveScale;
                Vector3 horizontal = new Vector3(1, 0, 0);
                // The tangent runs from the character's curve point to the point a tiny step to
                // the right, with x mapped back into mesh units.
                Vector3 tangent = new Vector3(x1 * (boundsMaxX - boundsMinX) + boundsMinX, y1) - new Vector3(offsetToMidBaseline.x, y0);
                // Acos of the dot with the unit horizontal gives the unsigned slope angle, and the
                // factor turns radians into the degrees Quaternion.Euler expects.
                float dot = Mathf.Acos(Vector3.Dot(horizontal, tangent.normalized)) * 57.2957795f;
                // A zero or negative cross z means a flat or downward slope, so the angle is taken
                // clockwise as 360 minus it.
                float cross = Vector3.Cross(horizontal, tangent).z > 0 ? dot : 360 - dot;
                // Raises the character by y0 and turns it by that angle about its baseline
                // midpoint, which the earlier shift made the origin.
                Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(0, y0, 0), Quaternion.Euler(0, 0, cross), Vector3.one);

                sourceVertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(sourceVertices[vertexIndex + 0]);
                sourceVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(sourceVertices[vertexIndex + 1]);
                sourceVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(sourceVertices[vertexIndex + 2]);
                sourceVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(sourceVertices[vertexIndex + 3]);

                // Restore our pivot point.
                sourceVertices[vertexIndex + 0] += offsetToMidBaseline;
                sourceVertices[vertexIndex + 1] += offsetToMidBaseline;
                sourceVertices[vertexIndex + 2] += offsetToMidBaseline;
                sourceVertices[vertexIndex + 3] += offsetToMidBaseline;
            }
            // Pushes the edited vertices to the mesh; clearing the flag afterwards ends the
            // one-shot rebuild armed by OnEnable.
            _textComponent.UpdateVertexData();
            _canUpdate = false;
        }
    }
}
