/*
 * Builds and caches materials for model parts and draws them grouped by material type. GetMaterial
 * keys each material by a caller key plus part index. Every part under one key shares a single
 * TMaterialRenderer, built from the first mesh of the model seen first for that key. SetupMaterial
 * clones an effect per material and reads the part's BasicEffect, using its emissive red channel
 * to choose between the emissive, alpha and default setups. The draw methods set device render
 * state and ask every renderer to draw the instances of one material type. ClearAllMaterial
 * disposes the cloned effects but keeps the renderers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Burst.Graphics
{
    //-----------------------------------------------------------------------------
    // TMaterialManager
    //-----------------------------------------------------------------------------
    public class TMaterialManager
    {
        private ContentManager mContentManager    = null;
        private TEffectManager mEffectManager  = null;
        private TRenderManager mRenderManager  = null;

        /// <summary>
        /// Materials are keyed as key + "_Part" + part index, for example "crate_Part2". Each entry
        /// holds its own cloned effect, which ClearAllMaterial disposes.
        /// </summary>
        private Dictionary<string, TMaterial>         mMaterialMap         = new Dictionary<string, TMaterial>();
        /// <summary>
        /// There is one renderer per caller key, shared by every part material created under that
        /// key, and each draw method iterates this map.
        /// </summary>
        private Dictionary<string, TMaterialRenderer> mMaterialRendererMap = new Dictionary<string, TMaterialRenderer>();

        private List<TMaterialRenderer>               mMaterialRenderers   = new List<TMaterialRenderer>();

        //-----------------------------------------------------------------------------
        // Constructor
        //-----------------------------------------------------------------------------
        public TMaterialManager(ContentManager contentManager, TEffectManager effectManager, TRenderManager renderManager)
        {
            this.mContentManager = contentManager;
            this.mEffectManager  = effectManager;
            this.mRenderManager  = renderManager;
        }
        //-----------------------------------------------------------------------------
        // Get MaterialRenderer
        //-----------------------------------------------------------------------------
        private TMaterialRenderer GetMaterialRenderer(string key, Model model)
        {
            // A later call with the same key but a different model gets back the renderer built
            // for the first model.
            if(!mMaterialRendererMap.ContainsKey(key))
            {
                // Only Meshes[0] is used, so for a model with several meshes just the first mesh
                // feeds the renderer.
                TMaterialRenderer materialRenderer = new TMaterialRenderer(mRenderManager.GraphicsDevice, model.Meshes[0]);
                mMaterialRendererMap.Add(key, materialRenderer);
                return materialRenderer;
            }
            else
            {
                return mMaterialRendererMap[key];
            }
        }
        
        //-----------------------------------------------------------------------------
        // GetMaterial
        //-----------------------------------------------------------------------------
        public TMaterial GetMaterial(string key, Model model, int modelPartIndex, string effectFileID)
        {
            // For key "crate" and modelPartIndex 2 this builds "crate_Part2". Parts of one model
            // therefore get separate materials while sharing a renderer.
            StringBuilder sb = new StringBuilder(key);
            sb.Append("_Part");
            sb.Append(modelPartIndex);

            string materialKey = sb.ToString();

            if(!mMaterialMap.ContainsKey(materialKey))
            {
                // The renderer is fetched before the material is constructed because TMaterial
                // takes it as a constructor argument.
                TMaterialRenderer renderer = GetMaterialRenderer(key, model);

                TMaterial materialInstance = new TMaterial(materialKey, mRenderManager, renderer, modelPartIndex);

                // The material is stored before SetupMaterial runs, so if setup throws, the map
                // still holds a material with no effect assigned.
                mMaterialMap.Add(materialKey, materialInstance);
                
                SetupMaterial(materialInstance, model, modelPartIndex, effectFileID);

                return materialInstance;
            }
            else
            {
                // A cached material is returned as it is, and the model and effectFileID passed on
                // this call are ignored.
                return mMaterialMap[materialKey];
            }
        }
        //-----------------------------------------------------------------------------
        // Setup material instance
        //-----------------------------------------------------------------------------
        private void SetupMaterial(TMaterial material, Model model, int modelPartIndex, string effectFileID)
        {
            // modelPartIndex has to be a valid index into the first mesh's MeshParts, otherwise an
            // ArgumentOutOfRangeException is thrown.
            ModelMeshPart meshPart = model.Meshes[0].MeshParts[modelPartIndex];

            if(meshPart.Effect is BasicEffect)
            {
                BasicEffect basicEffect = (BasicEffect)meshPart.Effect;

                // The emissive red channel acts as a selector rather than a color. Above 0.99
                // selects the emissive effect, a value in (0.05, 0.1] selects alpha, and any other
                // value keeps effectFileID with its default technique.
                float alpha = basicEffect.EmissiveColor.X;

                string effectID = effectFileID;

                if(alpha > 0.99f)
                {
                    // This overrides the caller's effectFileID for this material only.
                    effectID = "Effect/Emissive";
                    
                    material.MaterialType = TMaterialType.Emissive;
                }
                
                // The cached effect is cloned so that each material can change its own parameters
                // and technique without altering the instance held by mEffectManager.
                Effect effect = mEffectManager.GetEffect(effectID).Clone(mRenderManager.GraphicsDevice);
               
                material.SetEffect(effect);
                
                // Diffuse color, specular color, specular power and texture are copied from the
                // model's BasicEffect. These copies are made only on this branch.
                material.DiffuseColor  = new Color(basicEffect.DiffuseColor);
                material.SpecularColor = new Color(basicEffect.SpecularColor);
                material.SpecularPower = basicEffect.SpecularPower;
                material.DiffuseTexture = basicEffect.Texture;

                // Alpha
                if(alpha > 0.05f && alpha <= 0.1f)
                {
                    material.IsAlpha = true;

                    material.MaterialType = TMaterialType.Alpha;
                    
                    // The loop picks the first technique whose name contains "Alpha". If there is
                    // none, the effect keeps its current technique, although the material is still
                    // typed Alpha.
                    EffectTechniqueCollection techniques = material.EffectInstance.Techniques;
                    foreach(EffectTechnique technique in techniques)
                    {
                        if(technique.Name.Contains("Alpha"))
                        {
                            material.EffectInstance.CurrentTechnique = technique;

                            break;
                        }
                    }
                }
            }
            else
            {
                // A part whose effect is not a BasicEffect gets only the cloned effect. Its
                // colors, texture and material type stay at TMaterial's defaults.
                Effect effect = mEffectManager.GetEffect(effectFileID).Clone(mRenderManager.GraphicsDevice);
               
                material.SetEffect(effect);
            }
        }
        //-----------------------------------------------------------------------------
        // DrawAllMaterials
        //-----------------------------------------------------------------------------
        public void DrawAllMaterials()
        {
            RenderState renderState = mRenderManager.GraphicsDevice.RenderState;

            // Opaque instances are drawn first, with blending off and depth writes on, so the
            // later blended pass is depth-tested against them. Emissive materials are not drawn by
            // this method.
            renderState.AlphaBlendEnable = false;
            renderState.AlphaTestEnable  = false;

            renderState.DepthBufferEnable = true;
            renderState.DepthBufferWriteEnable = true;
            // The stencil test is switched on here and is not reset at the end of this method.
            renderState.StencilEnable = true;

            // Draw solid materials
            foreach(TMaterialRenderer renderer in mMaterialRendererMap.Values)
            {
                renderer.DrawAllInstances(TMaterialType.Opaque);
            }

            // Draw alpha materials
            renderState.AlphaBlendEnable = true;
            // Standard alpha blending: result = src * srcAlpha + dest * (1 - srcAlpha). Depth
            // writes stay enabled during this pass.
            renderState.SourceBlend      = Blend.SourceAlpha;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;

            renderState.AlphaTestEnable = false;

            foreach(TMaterialRenderer renderer in mMaterialRendererMap.Values)
            {
                renderer.DrawAllInstances(TMaterialType.Alpha);
            }
            //----------------------------------------
            // Reset render state
            //----------------------------------------
            renderState.AlphaBlendEnable = false;
            renderState.AlphaTestEnable  = false;

            renderState.CullMode = CullMode.CullCounterClockwiseFace;
            renderState.DepthBufferWriteEnable = true;
        }
        
        /// <summary>
        /// Draws only Emissive materials. Each one is switched to technique 1 and given the render
        /// manager's depth texture, then set back to technique 0. The emissive effect therefore
        /// needs at least two techniques and a "DepthTexture" parameter.
        /// </summary>
        public void DrawAllEmissiveMaterials()
        {
            RenderState renderState = mRenderManager.GraphicsDevice.RenderState;

            renderState.AlphaBlendEnable = false;
            renderState.AlphaTestEnable = false;

            // The depth texture is read once and the same texture is given to every emissive
            // material.
            Texture2D depthMap = mRenderManager.DepthTexture;

            foreach(TMaterial material in mMaterialMap.Values)
            {
                if(material.MaterialType == TMaterialType.Emissive)
                {
                    // Materials share no effect instance because each was cloned, so the technique
                    // has to be switched on every emissive material individually.
                    material.EffectInstance.CurrentTechnique = material.EffectInstance.Techniques[1];

                    material.EffectInstance.Parameters["DepthTexture"].SetValue(depthMap);
                }
            }


            foreach(TMaterialRenderer renderer in mMaterialRendererMap.Values)
            {
                renderer.DrawAllInstances(TMaterialType.Emissive);
            }

            foreach(TMaterial material in mMaterialMap.Values)
            {
                if(material.MaterialType == TMaterialType.Emissive)
                {
                    // After the draw, every emissive material is left on technique 0, whatever
                    // technique it held before this call.
                    material.EffectInstance.CurrentTechnique = material.EffectInstance.Techniques[0];
                }
            }
        }
        /// <summary>
        /// Draws all instances of one material type across every renderer with the supplied effect
        /// instead of each material's own effect.
        /// </summary>
        public void DrawMaterialInstancesByEffect(TMaterialType materialType, Effect effect)
        {
            foreach(TMaterialRenderer renderer in mMaterialRendererMap.Values)
            {
                renderer.DrawAllInstances(materialType, effect);
            }
        }
        //-----------------------------------------------------------------------------
        // ClearAllMaterial
        //-----------------------------------------------------------------------------
        public void ClearAllMaterial()
        {
            // Disposes each material's cloned effect and empties the map. mMaterialRendererMap is
            // kept, so a later GetMaterial for a known key reuses the existing renderer.
            foreach(TMaterial material in mMaterialMap.Values)
            {
                material.EffectInstance.Dispose();
            }
            mMaterialMap.Clear();
        }
        //-----------------------------------------------------------------------------
        // ClearWorldMatrices
        //-----------------------------------------------------------------------------
        public void ClearWorldMatrices()
        {
            // Clears every renderer's recorded instances. Materials and their effects stay cached.
            foreach(TMaterialRenderer renderer in mMaterialRendererMap.Values)
            {
                renderer.ClearInstances();
            }
        }
        //-----------------------------------------------------------------------------
        // Properties
        //-----------------------------------------------------------------------------
        public Dictionary<string, TMaterial> MaterialMap
        {
            // Returns the live dictionary, so callers that add or remove entries change the
            // manager's cache directly.
            get
            {
                return mMaterialMap;
            }
        }

        public TEffectManager EffectManager
        {
            get
            {
                return mEffectManager;
            }
        }

        public ContentManager ContentManager
        {
            get
            {
                return mContentManager;
            }
        }

        public TRenderManager RenderManager
        {
            get
            {
                return mRenderManager;
            }
        }


    }
}
