/*
 * Full-screen camera post effect: Awake builds a material from the serialized shader, each
 * OnRenderImage copies the public fields into its shader properties and blits the frame through
 * it, and OnDestroy releases the material.
 */
using System;
using UnityEngine;

namespace Graphic
{
    public class Deform : MonoBehaviour
    {
        [SerializeField] Shader shader;
        public float Progress, Force;
        public Texture2D Mask;

        Material material;

        public float Gradient = 1f;
        public Vector2 Offset = Vector2.zero;
        public Vector2 Scale = Vector2.one;

        void Awake () {
            material = new Material(shader);
        }

        void OnDestroy () {
            Destroy(material);
        }

        void OnRenderImage (RenderTexture src, RenderTexture dest) {
            Vector2 pos = transform.GetComponent<Camera>().transform.position;

            // Values are pushed every frame, so edits to the public fields show up on the next
            // rendered frame.
            material.SetFloat("_Gradient", Gradient);
            material.SetFloat("_Force", Force);
            material.SetFloat("_Progress", Progress);
            material.SetVector("_Offset", Offset);
            material.SetVector("_Scale", Scale);

            material.SetTexture("_DeformTexture", Mask);

            Graphics.Blit(src, dest, material);
        }
    }
}
