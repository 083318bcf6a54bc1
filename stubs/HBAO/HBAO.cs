// Stand-in for the HBAO ambient-occlusion image effect: a camera component that keeps its shader reference; nothing is rendered.
using UnityEngine;

namespace HorizonBasedAmbientOcclusion
{
    public class HBAO : MonoBehaviour
    {
        public Shader hbaoShader;
    }
}
