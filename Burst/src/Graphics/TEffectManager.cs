/*
 * Caches effects by asset name and writes per-frame camera, lighting and fog values into them.
 * GetEffect loads an effect once through the content manager and returns that same instance
 * afterwards. BindSharedParameters takes its values from the caller and, for fog, from the
 * assigned TRenderManager, which must be set before binding while any effect is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Burst.Scene;
#endregion

namespace Burst.Graphics
{
    public class TEffectManager
    {
        #region Private Fields

        private ContentManager mContentManager;

        private TRenderManager mRenderManager;

        private Dictionary<String, Effect> mEffectMap = new Dictionary<string, Effect>();

        #endregion

        #region Construction
        public TEffectManager(ContentManager contentManager)
        {
            mContentManager = contentManager;
        }

        #endregion

        #region Public Methods

        public Effect GetEffect(string effectFileID)
        {
            // Only a name not seen before goes to the content manager; repeated names return the
            // stored instance.
            if (!mEffectMap.ContainsKey(effectFileID))
            {
                Effect effect = mContentManager.Load<Effect>(effectFileID);
                mEffectMap.Add(effectFileID, effect);
            }
            return mEffectMap[effectFileID];
        }

        public void BindSharedParameters(ref Matrix view, 
            ref Matrix projection, 
            Vector3 cameraPosition,
            Color skyColor,
            Color groundColor,
            Vector3 sunDirection,
            Color sunColor,
            TPointLightNode[] pointLights)
        {
            // At most 12 point lights are bound: 20 lights give 12, 5 give 5, and an empty array
            // binds none while sNumLights is written as 0.
            int numLights = Math.Min(12, pointLights.Length);
            foreach (Effect effect in mEffectMap.Values)
            {
                effect.Parameters["sView"].SetValue(view);
                effect.Parameters["sProjection"].SetValue(projection);
                effect.Parameters["sSunDirection"].SetValue(sunDirection);
                // Colors are passed as Vector3, so their alpha is dropped.
                effect.Parameters["sSunColor"].SetValue(sunColor.ToVector3());
                effect.Parameters["sEyePosition"].SetValue(cameraPosition);
                effect.Parameters["sSkyColor"].SetValue(skyColor.ToVector3());
                effect.Parameters["sGroundColor"].SetValue(groundColor.ToVector3());
                effect.Parameters["sFogColor"].SetValue(TRenderManager.sFogColor.ToVector3());
                effect.Parameters["sFogParameters"].SetValue(mRenderManager.FogParameters);
                for (int i = 0; i < numLights; ++i)
                {
                    pointLights[i].BindEffectParameters(effect.Parameters["sLights"].Elements[i]);
                }
                effect.Parameters["sNumLights"].SetValue(numLights);

                // The loop stops after the first effect the map enumerates, so only that effect
                // receives these values; with an empty map nothing is written.
                break;
            }
        }
        #endregion

        #region Property
        public TRenderManager RenderManager
        {
            get { return mRenderManager; }
            set { mRenderManager = value; }
        }
        #endregion
    }
}
