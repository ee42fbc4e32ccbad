/*
 * Camera image effect that blurs a downsampled copy of the frame and hands it to a combine shader
 * along with the untouched source. The frame is shrunk through blur pass 0, then each iteration
 * runs a vertical and a horizontal pass, either the standard or the SGX pair, between temporaries;
 * the combine material then writes destination. If CheckResources reports no support, the frame is
 * copied unchanged.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Image Effects/Blur/Gradual Blur (Optimized)")]
    public class GradualBlurOptimized : PostEffectsBase
    {
        public enum BlurType
        {
            StandardGauss = 0,
            SgxGauss = 1,
        }

        public BlurType blurType = BlurType.StandardGauss;

        public Shader blurShader = null;
        private Material blurMaterial = null;
        
        public Shader combineShader = null;
        private Material combineMaterial = null;
        
        [Range(0f, 2f)]
        public int downsample = 1;
        [Range(0f, 10f)]
        public float blurSize = 3.0f;
        [Range(1, 4)]
        public int blurIterations = 2;

        public Material CombineMaterial
        {
            get
            {
                return combineMaterial;
            }
        }

        /// <summary>
        /// Builds or reuses both materials from their shaders on every call and reports whether the
        /// effect can run.
        /// </summary>
        public override bool CheckResources()
        {
            CheckSupport(false);

            blurMaterial = CheckShaderAndCreateMaterial(blurShader, blurMaterial);
            combineMaterial = CheckShaderAndCreateMaterial(combineShader, combineMaterial);

            if (!isSupported)
                ReportAutoDisable();

            return isSupported;
        }

        // Called by the camera to apply the image effect
        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if(!CheckResources()){
                Graphics.Blit(source, destination);
                return;
            }
            
            // Spread is scaled to the smaller texture: downsample 1 gives widthMod 0.5, so
            // blurSize 3 becomes 1.5.
            float widthMod = 1.0f / (1.0f * (1 << downsample));                                        

            blurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthMod, -blurSize * widthMod, 0.0f, 0.0f));
            source.filterMode = FilterMode.Bilinear;

            // Each downsample step halves the size: a 1920 by 1080 frame at downsample 1 blurs at
            // 960 by 540.
            int rtW = source.width >> downsample;
            int rtH = source.height >> downsample;
            
            // downsample
            RenderTexture rt = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
            rt.filterMode = FilterMode.Bilinear;
            Graphics.Blit(source, rt, blurMaterial, 0);

            // SGX mode uses passes 3 and 4 in place of 1 and 2.
            var passOffs = blurType == BlurType.StandardGauss ? 0 : 2;

            for (int i = 0; i < blurIterations; i++)
            {
                // Unlike the spread, the per-round increase is one unit regardless of blurSize:
                // with widthMod 0.5 and blurSize 3 the rounds use 1.5 and 2.5.
                float iterationOffs = (i * 1.0f);
                blurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthMod + iterationOffs, -blurSize * widthMod - iterationOffs, 0.0f, 0.0f));

                // vertical blur
                RenderTexture rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
                rt2.filterMode = FilterMode.Bilinear;
                Graphics.Blit(rt, rt2, blurMaterial, 1 + passOffs);
                RenderTexture.ReleaseTemporary(rt);
                rt = rt2;

                // horizontal blur
                rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
                rt2.filterMode = FilterMode.Bilinear;
                Graphics.Blit(rt, rt2, blurMaterial, 2 + passOffs);
                RenderTexture.ReleaseTemporary(rt);
                rt = rt2;
            }

            // The combine shader receives the full-size source as _OrigTex beside the blurred
            // texture.
            combineMaterial.SetTexture ("_OrigTex", source); 
            Graphics.Blit (rt, destination, combineMaterial); 
            
            RenderTexture.ReleaseTemporary(rt);
        }
        
        public void OnDisable () {
            if (blurMaterial) {
                DestroyImmediate (blurMaterial);
            }
            if (combineMaterial) {
                DestroyImmediate (combineMaterial); 
            }
        }
    }
}
