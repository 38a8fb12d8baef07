/*
 * Holds one directional light whose direction and colors live in shader effect parameters, plus a
 * view matrix that is rebuilt whenever its position or direction changes. Disabling writes black
 * to the color parameters but keeps the stored colors, so enabling the light again restores them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Graphics
{
    /// <summary>
    /// Represents an instance of a directional light.
    /// </summary>
    public sealed class PssmDirectionalLight
    {
		/// <summary>
		/// Starts false, so the color setters only cache values until the light is enabled.
		/// </summary>
		private bool enabled;
        private Vector3 position;
        private Vector3 diffuseColor;
        private Vector3 specularColor;
        private EffectParameter directionEffectParameter;
        private EffectParameter diffuseColorEffectParameter;
        private EffectParameter specularColorEffectParameter;

		/// <summary>
		/// Stored in radians; 90 degrees is about 1.571.
		/// </summary>
		public float FieldOfView = MathHelper.ToRadians(90);
		public float NearPlaneDistance = 0.01f;
		public float FarPlaneDistance = 400.0f;

		internal float farPlaneMaximum = 600.0f;

		/// <summary>
		/// The view matrix is recomputed here from Position and Direction; projection is only held
		/// by this class.
		/// </summary>
		internal Matrix view = Matrix.Identity;
		internal Matrix projection = Matrix.Identity;

		internal PssmDirectionalLight(EffectParameter direction, EffectParameter diffuseColor, EffectParameter specularColor)
        {
            this.directionEffectParameter = direction;
            this.diffuseColorEffectParameter = diffuseColor;
            this.specularColorEffectParameter = specularColor;
        }

        /// <summary>
        /// Copies the enabled flag and the colors but not position or direction, and writes the
        /// copied colors straight to the effect.
        /// </summary>
        internal void Copy(PssmDirectionalLight from)
        {
            this.enabled = from.enabled;
            this.diffuseColor = from.diffuseColor;
            this.specularColor = from.specularColor;

            this.diffuseColorEffectParameter.SetValue(this.diffuseColor);
            this.specularColorEffectParameter.SetValue(this.specularColor);
        }

		public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                // The effect parameters are written only when the flag actually changes.
                if (this.enabled != value)
                {
                    this.enabled = value;
                    if (this.enabled)
                    {
                        this.diffuseColorEffectParameter.SetValue(this.diffuseColor);
                        this.specularColorEffectParameter.SetValue(this.specularColor);
                    }
                    else
                    {
                        this.diffuseColorEffectParameter.SetValue(Vector3.Zero);
                        this.specularColorEffectParameter.SetValue(Vector3.Zero);
                    }
                }
            }
        }

        public Vector3 Position
        {
            get { return this.position; }
            set
            {
				if (this.position != value)
				{
					this.position = value;
					// Only a real change rebuilds the view, which looks from the position along
					// Direction with world up.
					this.view = Matrix.CreateLookAt(value, value + this.Direction, Vector3.Up);
				}
			}
        }

        public Vector3 Direction
        {
            // Direction has no field of its own: the effect parameter is its only store, so the
            // getter returns whatever the shader parameter holds.
            get { return this.directionEffectParameter.GetValueVector3(); }
            set
            {
                this.directionEffectParameter.SetValue(value);
                this.view = Matrix.CreateLookAt(this.Position, this.Position + value, Vector3.Up);
			}
        }

        public Vector3 DiffuseColor
        {
            get { return this.diffuseColor; }
            set
            {
                // While the light is disabled the effect keeps zero and only the cached value
                // changes; enabling the light later pushes the cached value.
                if (this.enabled)
                    this.diffuseColorEffectParameter.SetValue(value);

                this.diffuseColor = value;
            }
        }

        public Vector3 SpecularColor
        {
            get { return this.specularColor; }
            set
            {
                if (this.enabled)
                    this.specularColorEffectParameter.SetValue(value);

                this.specularColor = value;
            }
        }
    }
}
