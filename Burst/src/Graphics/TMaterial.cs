/*
 * Binds an effect and its lighting values (textures, colors, specular power, alpha) to geometry
 * and draws it, pushing each property value into the effect as it is set. Setting the effect
 * through SetEffect or EffectInstance caches its parameters, and that must happen before any
 * property setter or draw call. Draw methods bind the vertex and index buffers of a model's first
 * mesh and run every pass of the current technique. Instance data is kept by the material
 * renderer, which this class reaches through its renderer index.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

#endregion

namespace Burst.Graphics
{
	#region Delegate

	public delegate void TConfigRenderDelegate(TMaterial material);

	#endregion

	public class TMaterial
	{
		public static readonly int sMaxInstanceCount = 60;

		private EffectParameter[] mEffectParameters;
		private Effect mEffect;
		private ContentManager mContentManager;
		private GraphicsDevice mGraphicsDevice;
		private TRenderManager mRenderManager;
		private string mID;
		private string mName;
		private Texture2D mDiffuseTexture;
		private Texture2D mSpecularTexture;
		private Vector3 mDiffuseColor = Vector3.Zero;
		private Vector3 mSpecularColor = Vector3.Zero;
		private Vector3 mEmissiveColor = Vector3.Zero;
		private float mSpecularPower = 80.0f;
		private float mAlpha = 1.0f;
		private bool mIsAlpha;
		private bool mHasDiffuseTexture;
		private bool mHasSpecularTexture;

		// Instances info
		private List<Matrix> mWorldMatrices = new List<Matrix>();
		private ModelMesh mModelMesh;
		private int mMeshPartIndex;
		private EffectParameter mWorldParameter;

		private TMaterialType mMaterialType;

		private TMaterialRenderer mMaterialRenderer;
		private int mRendererIndex;

		// Material Configuration
		private List<EffectParameter> mCachedParameters = new List<EffectParameter>();
		private enum TParamType
		{
			HasDiffuseTexture,
			DiffuseTexture,
			HasSpecularTexture,
			SpecularTexture,
			DiffuseColor,
			SpecularColor,
			EmissiveColor,
			Alpha,
			TypeCount
		};

		/// <summary>
		/// No effect is set here, so mEffect and mEffectParameters stay null until SetEffect or the
		/// EffectInstance setter runs.
		/// </summary>
		public TMaterial(string id,
		                 TRenderManager renderManager,
		                 TMaterialRenderer materialRenderer,
		                 int rendererIndex)
		{
			mID = id;
			mRenderManager = renderManager;
			mContentManager = renderManager.ContentManager;
			mGraphicsDevice = renderManager.GraphicsDevice;
			mMaterialRenderer = materialRenderer;
			mRendererIndex = rendererIndex;
		}

		/// <summary>
		/// Each value is looked up by name on every call, and the two Has flags come from null
		/// checks on the textures rather than from mHasDiffuseTexture or mHasSpecularTexture.
		/// </summary>
		public virtual void BindAllParameters()
		{
			mEffect.Parameters["DiffuseTexture"].SetValue(mDiffuseTexture);
			mEffect.Parameters["HasDiffuseTexture"].SetValue(mDiffuseTexture != null);
			mEffect.Parameters["HasSpecularTexture"].SetValue(mSpecularTexture != null);
			mEffect.Parameters["SpecularTexture"].SetValue(mSpecularTexture);
			mEffect.Parameters["DiffuseColor"].SetValue(mDiffuseColor);
			mEffect.Parameters["SpecularColor"].SetValue(mSpecularColor);
			mEffect.Parameters["EmissiveColor"].SetValue(mEmissiveColor);
			mEffect.Parameters["SpecularPower"].SetValue(mSpecularPower);
			mEffect.Parameters["Alpha"].SetValue(mAlpha);
		}

		/// <summary>
		/// Empty hook that runs before each non-static draw, so a subclass can push per-frame
		/// values just before the passes start.
		/// </summary>
		protected virtual void BindDynamicParameters()
		{
		}

		#region Get Variant Material

		/// <summary>
		/// The copy shares the same Effect object, renderer and index, so setters on either
		/// material write into one effect. Only the diffuse color, specular color and material type
		/// are copied, and the rest keep field defaults; for example id "Rock" yields
		/// "Rock_Variant".
		/// </summary>
		public TMaterial GetVariantMaterial()
		{
			TMaterial mtrl = new TMaterial(mID + "_Variant",
			                               mRenderManager,
			                               mMaterialRenderer,
			                               mRendererIndex);
			mtrl.mEffect = mEffect;
			mtrl.LookUpEffectParameters();
			mtrl.mDiffuseColor = mDiffuseColor;
			mtrl.mSpecularColor = mSpecularColor;
			mtrl.MaterialType = mMaterialType;

			return mtrl;
		}

		#endregion

		#region Effect

		public void SetEffect(Effect effect)
		{
			// The renderer is told first, then the effect is stored and its parameters cached, so
			// later setters write to this effect.
			mMaterialRenderer.SetEffectAndMaterial(mRendererIndex, effect, this);
			mEffect = effect;
			LookUpEffectParameters();
		}

		private void LookUpEffectParameters()
		{
			// TypeCount is not a parameter but the array length, eight slots.
			mEffectParameters = new EffectParameter[(int)TParamType.TypeCount];
			for (int i = 0; i < (int)TParamType.TypeCount; ++i)
				mEffectParameters[i] = mEffect.Parameters[((TParamType)i).ToString()];
			mWorldParameter = mEffect.Parameters["World"];
		}

		public Effect GetEffect()
		{
			// This returns the renderer's effect at this material's index, which can differ from
			// mEffect after the EffectInstance setter stores a clone.
			return mMaterialRenderer.GetEffect(mRendererIndex);
		}

		#endregion

		#region Draw

		public void Draw(ref Matrix world)
		{
			mMaterialRenderer.Draw(ref world);
		}

		/// <summary>
		/// Only Meshes[0] is drawn. For each part the effect is begun and ended separately, after
		/// stream 0, the declaration, the indices and the world matrix are set.
		/// </summary>
		public void Draw(Model model, ref Matrix world)
		{
			BindDynamicParameters();

			ModelMesh mesh = model.Meshes[0];
			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				mGraphicsDevice.Vertices[0].SetSource(
					mesh.VertexBuffer,
					part.StreamOffset,
					part.VertexStride);
				mGraphicsDevice.VertexDeclaration = part.VertexDeclaration;
				mGraphicsDevice.Indices = mesh.IndexBuffer;

				mWorldParameter.SetValue(world);

				// SaveStateMode.None leaves render state changed by the passes as it is after End.
				mEffect.Begin(SaveStateMode.None);
				foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
				{
					pass.Begin();
					mGraphicsDevice.DrawIndexedPrimitives(
						PrimitiveType.TriangleList,
						part.BaseVertex, 0, part.NumVertices,
						part.StartIndex, part.PrimitiveCount);
					pass.End();
				}

				mEffect.End();
			}
		}

		/// <summary>
		/// The part must belong to the model's first mesh, since that mesh's vertex and index
		/// buffers are bound.
		/// </summary>
		public void Draw(Model model, ModelMeshPart meshPart, ref Matrix world)
		{
			BindDynamicParameters();

			mGraphicsDevice.Vertices[0].SetSource(
				model.Meshes[0].VertexBuffer,
				meshPart.StreamOffset,
				meshPart.VertexStride);
			mGraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
			mGraphicsDevice.Indices = model.Meshes[0].IndexBuffer;

			mWorldParameter.SetValue(world);

			mEffect.Begin(SaveStateMode.None);
			foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				mGraphicsDevice.DrawIndexedPrimitives(
					PrimitiveType.TriangleList,
					meshPart.BaseVertex, 0, meshPart.NumVertices,
					meshPart.StartIndex, meshPart.PrimitiveCount);
				pass.End();
			}

			mEffect.End();
		}

		/// <summary>
		/// No effect is begun here, so the parts draw with whatever effect or pipeline state is
		/// already active on the device.
		/// </summary>
		public static void Draw(GraphicsDevice device, Model model)
		{
			ModelMesh mesh = model.Meshes[0];

			// Render Each Mesh At a Time.
			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				// Set the mesh for drawing
				device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
				device.VertexDeclaration = part.VertexDeclaration;
				device.Indices = mesh.IndexBuffer;

				device.DrawIndexedPrimitives(PrimitiveType.TriangleList,
											 part.BaseVertex, 0,
											 part.NumVertices,
											 part.StartIndex,
											 part.PrimitiveCount);
			}
		}

		/// <summary>
		/// Unlike the instance Draw methods, the world matrix and other values must already be set
		/// on the effect by the caller.
		/// </summary>
		public static void DrawEffect(GraphicsDevice device, Model model, Effect effect)
		{
			ModelMesh mesh = model.Meshes[0];

			// Render Each Mesh At a Time.
			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				// Set the mesh for drawing
				device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
				device.VertexDeclaration = part.VertexDeclaration;
				device.Indices = mesh.IndexBuffer;

				// Then effect start
				effect.Begin();
				foreach (EffectPass pass in effect.CurrentTechnique.Passes)
				{
					pass.Begin();
					device.DrawIndexedPrimitives(PrimitiveType.TriangleList,
					                             part.BaseVertex, 0,
					                             part.NumVertices,
					                             part.StartIndex,
					                             part.PrimitiveCount);
					pass.End();
				}
				effect.End();
			}
		}

		/// <summary>
		/// The index buffer is bound but not used; DrawPrimitives reads vertices in order from
		/// vertex 0 and ignores BaseVertex and StartIndex.
		/// </summary>
		public static void DrawPrimitive(GraphicsDevice device, Model model)
		{
			ModelMesh mesh = model.Meshes[0];

			// Render Each Mesh At a Time.
			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				// Set the mesh for drawing
				device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
				device.VertexDeclaration = part.VertexDeclaration;
				device.Indices = mesh.IndexBuffer;

				device.DrawPrimitives(PrimitiveType.TriangleList, 0, part.PrimitiveCount);
			}
		}

		public static void DrawPoint(GraphicsDevice device, Model model)
		{
			ModelMesh mesh = model.Meshes[0];

			// Render Each Mesh At a Time.
			foreach (ModelMeshPart part in mesh.MeshParts)
			{
				// Set the mesh for drawing
				device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
				device.VertexDeclaration = part.VertexDeclaration;
				device.Indices = mesh.IndexBuffer;

				// Each vertex becomes one point, so the count is NumVertices rather than
				// PrimitiveCount.
				device.DrawPrimitives(PrimitiveType.PointList, 0, part.NumVertices);
			}
		}

		#endregion

		#region InstanceData

		public void AddInstance(Matrix worldMatrix)
		{
		}

		/// <summary>
		/// The matrix and per-instance colors go to the material renderer, not to mWorldMatrices.
		/// </summary>
		public void AddInstance(ref Matrix worldMatrix, Vector3[] colors)
		{
			// There is each object info.
			mMaterialRenderer.AddInstanceInfo(ref worldMatrix, colors);
		}

		public void ClearInstances()
		{
			mMaterialRenderer.ClearInstances();
		}

		/// <summary>
		/// Needs SetInstanceModel or SetInstanceModelByMaterial first, because the mesh and part
		/// index come from those fields.
		/// </summary>
		public virtual void DrawAllInstances()
		{
			if (mWorldMatrices.Count == 0)
			{
				return;
			}

			BindDynamicParameters();

			ModelMeshPart meshPart = mModelMesh.MeshParts[mMeshPartIndex];
			// Set the mesh for drawing
			mGraphicsDevice.Vertices[0].SetSource(
				mModelMesh.VertexBuffer,
				meshPart.StreamOffset,
				meshPart.VertexStride);
			mGraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
			mGraphicsDevice.Indices = mModelMesh.IndexBuffer;

			// Then effect start
			mEffect.Begin();
			// Passes form the outer loop and instances the inner one, so 2 passes and 3 matrices
			// give 6 draw calls with buffers bound once.
			for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; ++i)
			{
				mEffect.CurrentTechnique.Passes[i].Begin();

				for (int j = 0; j < mWorldMatrices.Count; j++)
				{
					mWorldParameter.SetValue(mWorldMatrices[j]);
					// The world matrix changes inside an active pass, so CommitChanges is needed
					// to send it to the device before each draw.
					mEffect.CommitChanges();
					mGraphicsDevice.DrawIndexedPrimitives(
						PrimitiveType.TriangleList,
						meshPart.BaseVertex,
						0,
						meshPart.NumVertices,
						meshPart.StartIndex,
						meshPart.PrimitiveCount);
				}

				mEffect.CurrentTechnique.Passes[i].End();
			}
			mEffect.End();
		}

		public void SetInstanceModel(ModelMesh modelMesh, int index)
		{
			mModelMesh = modelMesh;
			mMeshPartIndex = index;
		}

		/// <summary>
		/// Copies the mesh and part index from another material, so both draw the same geometry.
		/// </summary>
		public void SetInstanceModelByMaterial(TMaterial material)
		{
			mModelMesh = material.mModelMesh;
			mMeshPartIndex = material.mMeshPartIndex;
		}

		#endregion

		#region Configuration

		public void SetTexture(Texture texture, string parameterName)
		{
			mEffect.Parameters[parameterName].SetValue(texture);
		}

		/// <summary>
		/// Cached parameters are indexed by insertion order, so the first name added is read back
		/// with GetCachedParameter(0); adding a name twice stores it twice.
		/// </summary>
		public void AddCachedParameter(string parameterName)
		{
			mCachedParameters.Add(mEffect.Parameters[parameterName]);
		}

		public EffectParameter GetCachedParameter(int index)
		{
			return mCachedParameters[index];
		}

		#endregion
		
		#region Properties

		public Effect EffectInstance
		{
			get { return mEffect; }
			set
			{
				// Cloning gives this material its own effect, so its parameter values do not
				// change other users of the source effect. BindAllParameters then pushes every
				// stored value into the clone.
				mEffect = value.Clone(mGraphicsDevice);
				LookUpEffectParameters();

				BindAllParameters();
			}
		}

		public Texture2D DiffuseTexture
		{
			get { return mDiffuseTexture; }
			set
			{
				mDiffuseTexture = value;
				mEffectParameters[(int)TParamType.DiffuseTexture].SetValue(mDiffuseTexture);
				// Going through the HasDiffuseTexture property keeps the shader flag in step with
				// the texture, so null turns the flag off.
				HasDiffuseTexture = (mDiffuseTexture != null);
			}
		}

		public Texture2D SpecularTexture
		{
			get { return mSpecularTexture; }
			set
			{
				mSpecularTexture = value;
				mEffectParameters[(int)TParamType.SpecularTexture].SetValue(mSpecularTexture);
				HasSpecularTexture = (mSpecularTexture != null);
			}
		}

		public bool HasDiffuseTexture
		{
			get { return mHasDiffuseTexture; }
			set
			{
				mHasDiffuseTexture = value;
				mEffectParameters[(int)TParamType.HasDiffuseTexture].SetValue(mHasDiffuseTexture);
			}
		}

		public bool HasSpecularTexture
		{
			get { return mHasSpecularTexture; }
			set
			{
				mHasSpecularTexture = value;
				mEffectParameters[(int)TParamType.HasSpecularTexture].SetValue(mHasSpecularTexture);
			}
		}

		public Color DiffuseColor
		{
			// Converting to Color rounds each channel to a byte, so reading back after setting
			// VDiffuseColor can lose precision; the V properties keep full floats.
			get { return new Color(mDiffuseColor); }
			set
			{
				mDiffuseColor = value.ToVector3();
				mEffectParameters[(int)TParamType.DiffuseColor].SetValue(mDiffuseColor);
			}
		}

		public Color SpecularColor
		{
			get { return new Color(mSpecularColor); }
			set
			{
				mSpecularColor = value.ToVector3();
				mEffectParameters[(int)TParamType.SpecularColor].SetValue(mSpecularColor);
			}
		}

		public Color EmissiveColor
		{
			get { return new Color(mEmissiveColor); }
			set
			{
				mEmissiveColor = value.ToVector3();
				mEffectParameters[(int)TParamType.EmissiveColor].SetValue(mEmissiveColor);
			}
		}

		public Vector3 VDiffuseColor
		{
			get { return mDiffuseColor; }
			set
			{
				mDiffuseColor = value;
				mEffectParameters[(int)TParamType.DiffuseColor].SetValue(mDiffuseColor);
			}
		}

		public Vector3 VSpecularColor
		{
			get { return mSpecularColor; }
			set
			{
				mSpecularColor = value;
				mEffectParameters[(int)TParamType.SpecularColor].SetValue(mSpecularColor);
			}
		}

		public Vector3 VEmissiveColor
		{
			get { return mEmissiveColor; }
			set
			{
				mEmissiveColor = value;
				mEffectParameters[(int)TParamType.EmissiveColor].SetValue(mEmissiveColor);
			}
		}

		public float SpecularPower
		{
			get { return mSpecularPower; }
			set
			{
				mSpecularPower = value;
				// SpecularPower has no enum slot, so it is looked up by name on each set.
				mEffect.Parameters["SpecularPower"].SetValue(mSpecularPower);
			}
		}

		public float Alpha
		{
			get { return mAlpha; }
			set
			{
				mAlpha = value;
				mEffect.Parameters["Alpha"].SetValue(mAlpha);
				// Any assignment, even 1.0, switches the material type to Alpha; IsAlpha is a
				// separate flag and is not changed.
				mMaterialType = TMaterialType.Alpha;
			}
		}

		/// <summary>
		/// Gets model mesh.
		/// </summary>
		public ModelMesh InstanceModelMesh
		{
			get { return mModelMesh; }
		}

		public bool IsAlpha
		{
			set { mIsAlpha = value; }
			get { return mIsAlpha; }
		}

		#region Global

		public ContentManager ContentManager
		{
			get { return mContentManager; }
			set { mContentManager = value; }
		}

		public GraphicsDevice GraphicsDevice
		{
			get { return mGraphicsDevice; }
			set { mGraphicsDevice = value; }
		}

		public TRenderManager RenderManager
		{
			get { return mRenderManager; }
			set { mRenderManager = value; }
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public TMaterialType MaterialType
		{
			get { return mMaterialType; }
			set { mMaterialType = value; }
		}
		#endregion

		#endregion
	}
}
