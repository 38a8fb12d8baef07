/*
 * Renders parallel-split shadow maps from the first directional light and then draws the scene
 * with them, switching between the CreateShadow and ApplyShadow techniques. A frame needs this
 * order: set Camera, call BeginPssm with the scene bounds to fix the far plane and split
 * distances, then for each split index call BeginCreateShadow, draw the casters and call
 * EndCreateShadow, and last call BeginApplyShadow, draw, and call EndApplyShadow. The split
 * distances and the per-split light matrices are written during the shadow passes and read by
 * BeginApplyShadow. Material, light and shadow settings are stored in shader parameters, while the
 * shader variant is chosen from C# flags through a single integer index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Graphics
{
    //http://www.ogre3d.org/tikiwiki/PSSMShadows
    public class PssmEffect : Effect
    {
        /// <summary>
        /// Upper bound for SplitCount; it sizes the per-split parameter and matrix arrays, and the
        /// setter clamps any requested count into 1 to 3.
        /// </summary>
        const int MAX_SPLIT_COUNT = 3;

        EffectTechnique createShadowTechnique;
        EffectTechnique applyShadowTechnique;

        EffectParameter worldEffectParameter;
        EffectParameter viewEffectParameter;
        EffectParameter projectionEffectParameter;

        bool vertexColorEnabled;
        EffectParameter diffuseColorEffectParameter;
        EffectParameter emissiveColorEffectParameter;
        EffectParameter specularColorEffectParameter;
        EffectParameter specularPowerEffectParameter;
        EffectParameter alphaEffectParameter;
        EffectParameter eyePositionEffectParameter;

        bool diffuseTextureEnabled;
        EffectParameter diffuseTextureEffectParameter;

        bool lightingEnabled;
        bool preferPerPixelLighting;
        EffectParameter ambientLightColorEffectParameter;
        PssmDirectionalLight light0;
        PssmDirectionalLight light1;
        PssmDirectionalLight light2;

        /// <summary>
        /// Row-vector matrix that turns light clip coordinates in -1..1 into shadow map texture
        /// coordinates in 0..1, flipping Y and adding half a texel; rebuilt whenever ShadowMapSize
        /// changes.
        /// </summary>
        Matrix shadowMapTextureScale;
        EffectParameter shadowMapSizeEffectParameter;
        EffectParameter shadowBiasEffectParameter;
        EffectParameter shadowAlphaEffectParameter;
        EffectParameter[] shadowMapTexturesEffectParameters = new EffectParameter[MAX_SPLIT_COUNT];

        int splitCount = MAX_SPLIT_COUNT;
        float inverseSplitCount = 1f / MAX_SPLIT_COUNT;
        float splitSchemeLambda = 0.5f;
        /// <summary>
        /// Split boundaries, so it holds one more entry than there are splits: entry i is the near
        /// distance and entry i+1 the far distance of split i.
        /// </summary>
        float[] splitDistances = new float[MAX_SPLIT_COUNT + 1];
        /// <summary>
        /// Light view-projection times texture scale for each split, filled by BeginCreateShadow
        /// and uploaded by BeginApplyShadow.
        /// </summary>
        Matrix[] splitViewProjections = new Matrix[MAX_SPLIT_COUNT];
        EffectParameter splitCountEffectParameter;
        EffectParameter splitDistancesEffectParameter;
        EffectParameter splitViewProjectionsEffectParameter;

        const int PCF_SAMPLE_COUNT = 9;
        /// <summary>
        /// Texel offsets for a 3 by 3 filter around the sampled point, filled by the ShadowMapSize
        /// setter.
        /// </summary>
        Vector2[] pcfSamples = new Vector2[PCF_SAMPLE_COUNT];
        EffectParameter pcfSampleCountEffectParameter;
        EffectParameter pcfSamplesEffectParameter;

        EffectParameter shaderIndexEffectParameter;

        /// <summary>
        /// Holds the device's depth buffer between BeginCreateShadow and EndCreateShadow so it can
        /// be put back after the shadow pass.
        /// </summary>
        DepthStencilBuffer currentDepthStencilBuffer;
        RenderTarget2D[] shadowMapRenderTargets;
        DepthStencilBuffer shadowMapDepthStencilBuffer;

        Viewpoint.Camera camera;
        float cameraFarPlaneDistance;
        Matrix cameraProjection = Matrix.Identity;
        /// <summary>
        /// Scratch frustum and corner arrays are reused on every call so no per-frame allocation is
        /// needed.
        /// </summary>
        BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);
        Vector3[] frustumCorners = new Vector3[8];
        Vector3[] corners = new Vector3[8];

        /// <summary>
        /// Caches every technique and parameter by name, so the effect passed in must declare all
        /// of them, then sets defaults through the public properties so the shader and the C# state
        /// agree from the start.
        /// </summary>
        public PssmEffect(GraphicsDevice device, Effect cloneSource)
            : base(device, cloneSource)
        {
            createShadowTechnique = Techniques["CreateShadow"];
            applyShadowTechnique = Techniques["ApplyShadow"];

            shaderIndexEffectParameter = Parameters["ShaderIndex"];

            worldEffectParameter = Parameters["World"];
            viewEffectParameter = Parameters["View"];
            projectionEffectParameter = Parameters["Projection"];

            diffuseColorEffectParameter = Parameters["DiffuseColor"];
            emissiveColorEffectParameter = Parameters["EmissiveColor"];
            specularColorEffectParameter = Parameters["SpecularColor"];
            specularPowerEffectParameter = Parameters["SpecularPower"];
            alphaEffectParameter = Parameters["Alpha"];
            eyePositionEffectParameter = Parameters["EyePosition"];

            ambientLightColorEffectParameter = Parameters["AmbientLightColor"];
            diffuseTextureEffectParameter = Parameters["DiffuseTexture"];
            light0 = new PssmDirectionalLight(
                Parameters["Light0Direction"],
                Parameters["Light0DiffuseColor"],
                Parameters["Light0SpecularColor"]);
            light1 = new PssmDirectionalLight(
                Parameters["Light1Direction"],
                Parameters["Light1DiffuseColor"],
                Parameters["Light1SpecularColor"]);
            light2 = new PssmDirectionalLight(
                Parameters["Light2Direction"],
                Parameters["Light2DiffuseColor"],
                Parameters["Light2SpecularColor"]);

            shadowMapSizeEffectParameter = Parameters["ShadowMapSize"];
            shadowBiasEffectParameter = Parameters["ShadowBias"];
            shadowAlphaEffectParameter = Parameters["ShadowAlpha"];
            for (int i = 0; i < MAX_SPLIT_COUNT; i++)
                shadowMapTexturesEffectParameters[i] = Parameters[string.Concat("ShadowMapTexture", i)];

            splitCountEffectParameter = Parameters["SplitCount"];
            splitDistancesEffectParameter = Parameters["SplitDistances"];
            splitViewProjectionsEffectParameter = Parameters["SplitViewProjections"];

            pcfSampleCountEffectParameter = Parameters["PCFSampleCount"];
            pcfSamplesEffectParameter = Parameters["PCFSamples"];

            World = Matrix.Identity;
            DiffuseColor = Vector3.One;
            SpecularColor = Vector3.One;
            EmissiveColor = Vector3.Zero;
            SpecularPower = 16;
            Alpha = 1f;
            // All four flags are still false here, so this writes index 0.
            UpdateShaderIndex();

            AmbientLightColor = new Vector3(0.525f, 0.525f, 0.525f);
            light0.Enabled = false;
            light0.Direction = Vector3.Up;
            light0.DiffuseColor = Vector3.Zero;
            light0.SpecularColor = Vector3.Zero;
            light1.Enabled = false;
            light1.Direction = Vector3.Up;
            light1.DiffuseColor = Vector3.Zero;
            light1.SpecularColor = Vector3.Zero;
            light2.Enabled = false;
            light2.Direction = Vector3.Up;
            light2.DiffuseColor = Vector3.Zero;
            light2.SpecularColor = Vector3.Zero;

            // A clone source may already hold the size, so it is cleared first to make the
            // assignment below build the shadow maps, texture scale and PCF samples.
            shadowMapSizeEffectParameter.SetValue(0);
            // The setter allocates one render target per split using the current splitCount, which
            // starts at MAX_SPLIT_COUNT.
            ShadowMapSize = 1024;
            ShadowBias = 0f;
            ShadowAlpha = 0.5f;

            SplitCount = MAX_SPLIT_COUNT;

            PcfSampleCount = PCF_SAMPLE_COUNT;
        }

        public Matrix World
        {
            // Properties like this one keep no C# copy; they read and write the shader parameter
            // directly.
            set { worldEffectParameter.SetValue(value); }
            get { return worldEffectParameter.GetValueMatrix(); }
        }

        public Viewpoint.Camera Camera
        {
            set { camera = value; }
            get { return camera; }
        }

        public bool VertexColorEnabled
        {
            set
            {
                vertexColorEnabled = value;
                // Each shader-variant flag rebuilds the index immediately, so any order of flag
                // changes ends in a consistent variant.
                UpdateShaderIndex();
            }
            get { return vertexColorEnabled; }
        }

        public Vector3 DiffuseColor
        {
            set { diffuseColorEffectParameter.SetValue(value); }
            get { return diffuseColorEffectParameter.GetValueVector3(); }
        }

        public Vector3 EmissiveColor
        {
            set { emissiveColorEffectParameter.SetValue(value); }
            get { return emissiveColorEffectParameter.GetValueVector3(); }
        }

        public Vector3 SpecularColor
        {
            set { specularColorEffectParameter.SetValue(value); }
            get { return specularColorEffectParameter.GetValueVector3(); }
        }

        public float SpecularPower
        {
            set { specularPowerEffectParameter.SetValue(value); }
            get { return specularPowerEffectParameter.GetValueSingle(); }
        }

        public float Alpha
        {
            set { alphaEffectParameter.SetValue(value); }
            get { return alphaEffectParameter.GetValueSingle(); }
        }

        public Vector3 AmbientLightColor
        {
            set { ambientLightColorEffectParameter.SetValue(value); }
            get { return ambientLightColorEffectParameter.GetValueVector3(); }
        }

        public PssmDirectionalLight DirectionalLight0 { get { return light0; } }
        public PssmDirectionalLight DirectionalLight1 { get { return light1; } }
        public PssmDirectionalLight DirectionalLight2 { get { return light2; } }

        public bool LightingEnabled
        {
            set
            {
                lightingEnabled = value;
                UpdateShaderIndex();
            }
            get { return lightingEnabled; }
        }

        public bool PreferPerPixelLighting
        {
            set
            {
                preferPerPixelLighting = value;
                UpdateShaderIndex();
            }
            get { return preferPerPixelLighting; }
        }

        public bool DiffuseTextureEnabled
        {
            set
            {
                diffuseTextureEnabled = value;
                UpdateShaderIndex();
            }
            get { return diffuseTextureEnabled; }
        }

        public Texture2D DiffuseTexture
        {
            set { diffuseTextureEffectParameter.SetValue(value); }
            get { return diffuseTextureEffectParameter.GetValueTexture2D(); }
        }

        public int ShadowMapSize
        {
            get { return shadowMapSizeEffectParameter.GetValueInt32(); }
            set
            {
                // An unchanged size skips rebuilding the render targets; the constructor relies on
                // clearing the parameter to 0 to get past this check.
                if (ShadowMapSize == value)
                    return;
                UnloadContent();
                // The parameter is written before LoadContent because LoadContent reads the size
                // back from it.
                shadowMapSizeEffectParameter.SetValue(value);
                // For a size of 1024, half is 0.5 + 0.00048828 = 0.50048828, so u = 0.5 * x + half
                // and v = -0.5 * y + half; x = -1 maps to about 0 and x = 1 to about 1, with the
                // extra half texel aligning samples to texel centres under Direct3D 9.
                float half = 0.5f + (0.5f / value);
                shadowMapTextureScale = new Matrix(
                    0.5f, 0, 0, 0,
                    0, -0.5f, 0, 0,
                    0, 0, 1.0f, 0,
                    half, half, 0, 1);
                // One texel in texture coordinates, about 0.0009766 at size 1024; the samples are
                // the centre followed by its eight neighbours going round the ring.
                float offset = 1.0f / value;
                pcfSamples[0] = new Vector2(0.0f, 0.0f);
                pcfSamples[1] = new Vector2(0.0f, offset);
                pcfSamples[2] = new Vector2(offset, offset);
                pcfSamples[3] = new Vector2(offset, 0.0f);
                pcfSamples[4] = new Vector2(offset, -offset);
                pcfSamples[5] = new Vector2(0.0f, -offset);
                pcfSamples[6] = new Vector2(-offset, -offset);
                pcfSamples[7] = new Vector2(-offset, 0.0f);
                pcfSamples[8] = new Vector2(-offset, offset);
                pcfSamplesEffectParameter.SetValue(pcfSamples);
                LoadContent();
            }
        }

        public float ShadowBias
        {
            set { shadowBiasEffectParameter.SetValue(value); }
            get { return shadowBiasEffectParameter.GetValueSingle(); }
        }

        public float ShadowAlpha
        {
            set { shadowAlphaEffectParameter.SetValue(value); }
            get { return shadowAlphaEffectParameter.GetValueSingle(); }
        }

        public int SplitCount
        {
            set
            {
                // A request of 5 becomes 3 and 0 becomes 1; only a real change reallocates the
                // arrays and the render targets.
                value = MathExtension.Clamp(value, 1, MAX_SPLIT_COUNT);
                if (splitCount != value)
                {
                    splitCount = value;
                    splitCountEffectParameter.SetValue(value);
                    splitViewProjections = new Matrix[splitCount];
                    // Used by CalculateSplitDistances to place split i at fraction i / splitCount
                    // of the depth range.
                    inverseSplitCount = 1f / splitCount;
                    splitDistances = new float[splitCount + 1];
                    LoadContent();
                }
            }
            get { return splitCount; }
        }

        public float SplitSchemeLambda
        {
            // 0 gives evenly spaced splits and 1 gives logarithmically spaced ones; values between
            // blend the two.
            set { splitSchemeLambda = MathHelper.Clamp(value, 0f, 1f); }
            get { return splitSchemeLambda; }
        }

        public int PcfSampleCount
        {
            set { pcfSampleCountEffectParameter.SetValue(value); }
            get { return pcfSampleCountEffectParameter.GetValueInt32(); }
        }

        protected override void Dispose(bool disposing)
        {
            // Render targets and the depth buffer are released only on an explicit dispose.
            if (disposing)
                UnloadContent();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The base constructor copies parameter values, but the variant flags, split settings and
        /// camera live in C# fields, so they are copied here.
        /// </summary>
        public override Effect Clone(GraphicsDevice device)
        {
            PssmEffect clone = new PssmEffect(device, this);
            // Flags are assigned to fields directly, skipping their setters, so the shader index
            // is rebuilt once below instead.
            clone.preferPerPixelLighting = preferPerPixelLighting;
            clone.lightingEnabled = lightingEnabled;
            clone.diffuseTextureEnabled = diffuseTextureEnabled;
            clone.vertexColorEnabled = vertexColorEnabled;
            // Rebuilds render targets only if this size differs from the 1024 the clone's
            // constructor set.
            clone.ShadowMapSize = ShadowMapSize;
            clone.SplitCount = SplitCount;
            clone.SplitSchemeLambda = SplitSchemeLambda;
            clone.Camera = Camera;
            clone.UpdateShaderIndex();
            clone.DirectionalLight0.Copy(DirectionalLight0);
            clone.DirectionalLight1.Copy(DirectionalLight1);
            clone.DirectionalLight2.Copy(DirectionalLight2);
            return clone;
        }

        /// <summary>
        /// Camera must be set first; the bounds limit the far plane so the splits cover only the
        /// scene, not the camera's full range.
        /// </summary>
        public void BeginPssm(BoundingBox bounds)
        {
            CalculateCameraFarPlaneDistance(ref bounds);
            CalculateSplitDistances();
        }

        public void EndPssm()
        {
        }

        /// <summary>
        /// index must be in 0 to SplitCount - 1 and is read as the split between
        /// splitDistances[index] and splitDistances[index + 1]; BeginPssm must already have filled
        /// those distances.
        /// </summary>
        public void BeginCreateShadow(int index)
        {
            float nearClip = splitDistances[index];
            float farClip = splitDistances[index + 1];
            CalculateCameraSplitFrustum(nearClip, farClip);
            // Refits light0's projection to the corners of this split's camera frustum.
            CalculateLightSplitProjection();
            currentDepthStencilBuffer = GraphicsDevice.DepthStencilBuffer;
            // The shadow map is size by size, so it is given its own depth buffer in place of the
            // device's.
            GraphicsDevice.DepthStencilBuffer = shadowMapDepthStencilBuffer;
            GraphicsDevice.SetRenderTarget(0, shadowMapRenderTargets[index]);
            // Every colour channel is cleared to float.MaxValue and depth to 1, so texels no
            // caster touches hold the largest depth.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, new Vector4(float.MaxValue), 1f, 0);
            CurrentTechnique = createShadowTechnique;
            viewEffectParameter.SetValue(light0.view);
            projectionEffectParameter.SetValue(light0.projection);
            // Stored with the texture scale already applied so the apply pass can go from a
            // position straight to shadow map coordinates for this split.
            splitViewProjections[index] = light0.view * light0.projection * shadowMapTextureScale;
        }

        /// <summary>
        /// Must get the same index as the matching BeginCreateShadow; the render target is unbound
        /// before its texture is bound to that split's sampler parameter.
        /// </summary>
        public void EndCreateShadow(int index)
        {
            GraphicsDevice.DepthStencilBuffer = currentDepthStencilBuffer;
            GraphicsDevice.SetRenderTarget(0, null);
            shadowMapTexturesEffectParameters[index].SetValue(shadowMapRenderTargets[index].GetTexture());
        }

        /// <summary>
        /// Uploads the split distances and the matrices gathered during all the shadow passes, so
        /// it must run after every EndCreateShadow of the frame.
        /// </summary>
        public void BeginApplyShadow()
        {
            CurrentTechnique = applyShadowTechnique;
            viewEffectParameter.SetValue(camera.View);
            projectionEffectParameter.SetValue(camera.Projection);
            splitDistancesEffectParameter.SetValue(splitDistances);
            splitViewProjectionsEffectParameter.SetValue(splitViewProjections);
            // Inverting the view matrix gives the camera's world transform, whose translation is
            // the eye position.
            eyePositionEffectParameter.SetValue(Matrix.Invert(camera.View).Translation);
        }

        public void EndApplyShadow()
        {
        }

        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
            AmbientLightColor = new Vector3(0.05333332f, 0.09882354f, 0.1819608f);

            float lightAngle = MathHelper.ToRadians(135);
            Vector3 lightColor = new Vector3(1, 0.9607844f, 0.8078432f);

            DirectionalLight0.DiffuseColor = lightColor;
            // With the 135 degree angle, sin and cos are about 0.7071 and -0.7071, placing light0
            // at about (-148.5, 210, 148.5) before its direction is aimed at the origin.
            DirectionalLight0.Position = new Vector3((float)(-210 * Math.Sin(lightAngle)), 210, (float)(-210 * Math.Cos(lightAngle)));
            DirectionalLight0.Direction = Vector3.Normalize(Vector3.Zero - light0.Position);
            DirectionalLight0.SpecularColor = lightColor;
            DirectionalLight0.Enabled = true;

            DirectionalLight1.DiffuseColor = new Vector3(0.9647059f, 0.7607844f, 0.4078432f);
            DirectionalLight1.Direction = new Vector3(0.7198464f, 0.3420201f, 0.6040227f);
            DirectionalLight1.SpecularColor = Vector3.Zero;
            DirectionalLight1.Enabled = true;

            lightColor = new Vector3(0.3231373f, 0.3607844f, 0.3937255f);
            DirectionalLight2.DiffuseColor = lightColor;
            DirectionalLight2.Direction = new Vector3(0.4545195f, -0.7660444f, 0.4545195f);
            DirectionalLight2.SpecularColor = lightColor;
            DirectionalLight2.Enabled = true;
        }

        /// <summary>
        /// Bit-style sum: vertex colour adds 1, texture adds 2, lighting adds 4 and per-pixel
        /// lighting another 4, giving 0 to 11; for example texture with per-pixel lighting gives 2
        /// + 4 + 4 = 10. PreferPerPixelLighting has no effect while lighting is off.
        /// </summary>
        void UpdateShaderIndex()
        {
            int shaderIndex = 0;

            if (vertexColorEnabled)
                shaderIndex += 1;

            if (diffuseTextureEnabled)
                shaderIndex += 2;

            if (lightingEnabled)
                shaderIndex += 4;

            if (lightingEnabled && preferPerPixelLighting)
                shaderIndex += 4;

            shaderIndexEffectParameter.SetValue(shaderIndex);
        }

        /// <summary>
        /// Called from the ShadowMapSize and SplitCount setters; it releases the old resources
        /// first so repeated calls do not keep stale targets.
        /// </summary>
        void LoadContent()
        {
            UnloadContent();

            // Create shadow map render target.
            int size = ShadowMapSize;
            SurfaceFormat surfaceFormat = SurfaceFormat.Single;
            // Tries a 32-bit float render target, then a 16-bit float one, then falls back to
            // Color, checked against the current display format.
            if (!GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(DeviceType.Hardware, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format, TextureUsage.Linear, QueryUsages.None, ResourceType.RenderTarget, surfaceFormat))
            {
                surfaceFormat = SurfaceFormat.HalfSingle;
                if (!GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(DeviceType.Hardware, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format, TextureUsage.Linear, QueryUsages.None, ResourceType.RenderTarget, surfaceFormat))
                    surfaceFormat = SurfaceFormat.Color;
            }
            // One render target per split, each size by size with a single mip level.
            shadowMapRenderTargets = new RenderTarget2D[SplitCount];
            for (int i = 0; i < SplitCount; i++)
                shadowMapRenderTargets[i] = new RenderTarget2D(GraphicsDevice, size, size, 1, surfaceFormat);

            // Create depth stencil buffer for shadow map.
            DepthFormat depthFormat = DepthFormat.Depth24Stencil8Single;
            // The depth format is checked against whichever surface format was chosen above,
            // falling back twice down to Depth24.
            if (!GraphicsAdapter.DefaultAdapter.CheckDepthStencilMatch(DeviceType.Hardware, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format, surfaceFormat, depthFormat))
            {
                depthFormat = DepthFormat.Depth24Stencil8;
                if (!GraphicsAdapter.DefaultAdapter.CheckDepthStencilMatch(DeviceType.Hardware, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format, surfaceFormat, depthFormat))
                    depthFormat = DepthFormat.Depth24;
            }
            // A single depth buffer serves every split, since the shadow passes run one after
            // another.
            shadowMapDepthStencilBuffer = new DepthStencilBuffer(GraphicsDevice, size, size, depthFormat);
        }

        void UnloadContent()
        {
            // Both checks cover the first call, made before any resource exists.
            if (shadowMapRenderTargets != null)
                for (int i = 0; i < shadowMapRenderTargets.Length; i++)
                    shadowMapRenderTargets[i].Dispose();
            if (shadowMapDepthStencilBuffer != null)
                shadowMapDepthStencilBuffer.Dispose();
        }

        /// <summary>
        /// Finds the view-space depth of the farthest scene-box corner in front of the camera to
        /// use as the far plane.
        /// </summary>
        void CalculateCameraFarPlaneDistance(ref BoundingBox bounds)
        {
            float minZ = 0f;
            bounds.GetCorners(corners);
            for (int i = 0; i < 8; i++)
            {
                // Third column of the row-vector view matrix, so this is the corner's view-space
                // z; points in front of the camera have negative z.
                float z = corners[i].X * camera.View.M13 + corners[i].Y * camera.View.M23 + corners[i].Z * camera.View.M33 + camera.View.M43;
                // minZ starts at 0, so corners behind the camera are ignored; if every corner is
                // behind, the far plane ends up equal to the near plane.
                if (z < minZ)
                    minZ = z;
            }
            // For example, near 1 and farthest corner at z = -99 give a far distance of 100.
            cameraFarPlaneDistance = camera.NearPlaneDistance - minZ;
        }

        /// <summary>
        /// Each boundary blends a logarithmic split, near * (far / near)^(i / n), with a linear
        /// one, near + (far - near) * i / n, weighted by the lambda. With near 1, far 100, 3 splits
        /// and lambda 0.5, split 1 is (4.64 + 34) / 2 = 19.32 and split 2 is (21.54 + 67) / 2 =
        /// 44.27.
        /// </summary>
        void CalculateSplitDistances()
        {
            float farNearRatio = cameraFarPlaneDistance / camera.NearPlaneDistance;
            for (int i = 0; i < splitCount; ++i)
            {
                float fraction = i * inverseSplitCount;
                float log = (float)(camera.NearPlaneDistance * Math.Pow(farNearRatio, fraction));
                float linear = camera.NearPlaneDistance + (cameraFarPlaneDistance - camera.NearPlaneDistance) * fraction;
                splitDistances[i] = log * splitSchemeLambda + linear * (1f - splitSchemeLambda);
            }
            splitDistances[0] = camera.NearPlaneDistance;
            // The loop stops before the last entry, so both ends are set here to exactly the near
            // and far distances.
            splitDistances[splitCount] = cameraFarPlaneDistance;
        }

        /// <summary>
        /// Uses the camera's field of view and aspect ratio with only this split's depth range,
        /// leaving the world-space corners of that slice in frustumCorners.
        /// </summary>
        void CalculateCameraSplitFrustum(float nearPlaneDistance, float farPlaneDistance)
        {
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(
                camera.FieldOfView,
                camera.Viewport.AspectRatio,
                nearPlaneDistance,
                farPlaneDistance);
            frustum.Matrix = camera.View * projection;
            frustum.GetCorners(frustumCorners);
        }

        void CalculateLightSplitProjection()
        {
            // 计算必需的光源视口投影矩阵
            Matrix.CreatePerspectiveFieldOfView(light0.FieldOfView, 1, light0.NearPlaneDistance, light0.farPlaneMaximum, out light0.projection);
            // The full, uncropped light view-projection is used to find where this split's corners
            // land.
            Matrix lightViewProjection = light0.view * light0.projection;
            BoundingBox lightSpaceBounds = BoundingBoxExtension.Empty;
            // Max.Z starts at 0, so the depth range kept below always includes 0.
            lightSpaceBounds.Max.Z = 0;
            for (int i = 0; i < 8; i++)
            {
                Vector4 temp;
                Vector4.Transform(ref frustumCorners[i], ref lightViewProjection, out temp);
                // Only X and Y are divided by W; Z keeps its undivided clip-space value.
                float inverseW = 1f / temp.W;
                temp.X *= inverseW;
                temp.Y *= inverseW;
                if (temp.X < lightSpaceBounds.Min.X)
                    lightSpaceBounds.Min.X = temp.X;
                if (temp.X > lightSpaceBounds.Max.X)
                    lightSpaceBounds.Max.X = temp.X;
                if (temp.Y < lightSpaceBounds.Min.Y)
                    lightSpaceBounds.Min.Y = temp.Y;
                if (temp.Y > lightSpaceBounds.Max.Y)
                    lightSpaceBounds.Max.Y = temp.Y;
                if (temp.Z < lightSpaceBounds.Min.Z)
                    lightSpaceBounds.Min.Z = temp.Z;
                if (temp.Z > lightSpaceBounds.Max.Z)
                    lightSpaceBounds.Max.Z = temp.Z;
            }
            // Clamping keeps the crop inside the light's original frustum, so it can only zoom in.
            lightSpaceBounds.Min.X = MathHelper.Clamp(lightSpaceBounds.Min.X, -1, 1);
            lightSpaceBounds.Max.X = MathHelper.Clamp(lightSpaceBounds.Max.X, -1, 1);
            lightSpaceBounds.Min.Y = MathHelper.Clamp(lightSpaceBounds.Min.Y, -1, 1);
            lightSpaceBounds.Max.Y = MathHelper.Clamp(lightSpaceBounds.Max.Y, -1, 1);
            lightSpaceBounds.Min.Z = 0;
            // Maps Min.X..Max.X onto -1..1; for example -0.2..0.6 gives scaleX 2.5 and offsetX
            // -0.5, so -0.2 becomes -1 and 0.6 becomes 1.
            float scaleX = 2f / (lightSpaceBounds.Max.X - lightSpaceBounds.Min.X);
            float offsetX = -0.5f * (lightSpaceBounds.Max.X + lightSpaceBounds.Min.X) * scaleX;
            float scaleY = 2f / (lightSpaceBounds.Max.Y - lightSpaceBounds.Min.Y);
            float offsetY = -0.5f * (lightSpaceBounds.Max.Y + lightSpaceBounds.Min.Y) * scaleY;
            // Min.Z was forced to 0, so depth 0..Max.Z is mapped to 0..1 and offsetZ is zero.
            float scaleZ = 1f / (lightSpaceBounds.Max.Z - lightSpaceBounds.Min.Z);
            float offsetZ = -lightSpaceBounds.Min.Z * scaleZ;
            Matrix lightProjectionCrop = new Matrix(
                scaleX, 0.0f, 0.0f, 0.0f,
                0.0f, scaleY, 0.0f, 0.0f,
                0.0f, 0.0f, scaleZ, 0.0f,
                offsetX, offsetY, offsetZ, 1.0f);
            light0.projection *= lightProjectionCrop;
            float lightFarPlane = 1f / light0.farPlaneMaximum;
            // M33 and M43 are the only terms feeding output depth in this perspective-times-crop
            // product, so this divides the final depth by farPlaneMaximum.
            light0.projection.M33 *= lightFarPlane;
            light0.projection.M43 *= lightFarPlane;
        }
    }
}
