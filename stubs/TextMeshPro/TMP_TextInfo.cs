// Stand-in for TMPro.TMP_TextInfo, TMP_CharacterInfo and TMP_MeshInfo (TextMesh Pro): the characters
// and vertices that TMP_Text.ForceMeshUpdate lays out.
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public float baseLine;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
    }
}
