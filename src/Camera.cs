/*
 * Holds a perspective camera: position, target and up vector plus lens settings, which Refresh
 * turns into View and Projection matrices and a BoundingFrustum. Reset loads the defaults and then
 * calls Refresh. The SetRotation and SetDistance methods only move Position, Target and the axis
 * vectors, so the caller must run Refresh afterwards before the change reaches View, Projection or
 * the frustum. Other code reads the internal fields directly, and the IFormattable implementation
 * prints selected fields as text.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GemChase
{
    public class Camera : IFormattable
    {
        //Default values
        public const float DEF_FOV = MathHelper.PiOver4;
        public const float DEF_ASPECT = 16.0f / 9.0f;
        public const float DEF_NEARPLANE = 1;
        public const float DEF_FARPLANE = 15000;

        /// <summary>
        /// These are readonly instance fields rather than constants because a Vector3 cannot be a
        /// compile-time constant. By default the camera sits 150 units along +Z and looks at the
        /// origin.
        /// </summary>
        public readonly Vector3 DEF_POSITION = Vector3.Backward * 150;
        public readonly Vector3 DEF_UPVECTOR = Vector3.Up;
        public readonly Vector3 DEF_RIGHTVEC = Vector3.Right;
        public readonly Vector3 DEF_TARGET = Vector3.Zero;

        //Regular stuff
        internal Matrix View;
        internal Matrix Projection;
        internal BoundingFrustum ViewFrustum;
        internal Vector3 Position, Target;
        internal Vector3 UpVector;
        internal Vector3 Forward;
        internal Vector3 Right;
        internal float FieldOfView;
        internal float AspectRatio;
        internal float Farplane, Nearplane;

        public Camera()
        {
            this.Reset();
        }

        public void Reset()
        {
            this.FieldOfView = DEF_FOV;
            this.AspectRatio = DEF_ASPECT;
            this.Nearplane = DEF_NEARPLANE;
            this.Farplane = DEF_FARPLANE;

            this.Position = this.DEF_POSITION;
            this.UpVector = this.DEF_UPVECTOR;

            this.Target = this.DEF_TARGET;

            this.ViewFrustum = new BoundingFrustum(Matrix.Multiply(View, Projection));

            this.Refresh();
        }

        public void Refresh()
        {
            // Forward is derived from the two points and normalized, and the SetDistance methods
            // rely on that because they scale Forward by a distance. With the defaults Forward is
            // (0,0,-1).
            this.Forward = Target - Position;
            this.Forward.Normalize();

            this.View = Matrix.CreateLookAt(this.Position, this.Target, this.UpVector);
            this.Projection = Matrix.CreatePerspectiveFieldOfView(this.FieldOfView, this.AspectRatio, this.Nearplane, this.Farplane);
            this.ViewFrustum = new BoundingFrustum(Matrix.Multiply(View, Projection));
        }

        /// <summary>
        /// Turns the camera in place. The three axes come from rotating the unit axes by yaw, pitch
        /// and roll, and Target moves along the new Forward at its old distance. The angles are
        /// absolute and are not added to the current orientation.
        /// </summary>
        public void SetRotationAroudPosition(float yaw, float pitch, float roll)
        {
            Matrix rotation = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);

            this.Forward = Vector3.Transform(Vector3.Forward, rotation);
            this.Right = Vector3.Transform(Vector3.Right, rotation);
            this.UpVector = Vector3.Transform(Vector3.Up, rotation);

            float distance = Vector3.Distance(this.Position, this.Target);
            Target = Position + Forward * distance;
        }

        /// <summary>
        /// Orbits a fixed Target at the current distance. With the defaults and zero angles,
        /// Forward is (0,0,-1), so Position becomes 0 - (0,0,-1)*150 = (0,0,150) and does not
        /// change.
        /// </summary>
        public void SetRotationAroundTarget(float yaw, float pitch, float roll)
        {
            Matrix rotation = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);

            this.Forward = Vector3.Transform(Vector3.Forward, rotation);
            this.Right = Vector3.Transform(Vector3.Right, rotation);
            this.UpVector = Vector3.Transform(Vector3.Up, rotation);

            float distance = Vector3.Distance(this.Position, this.Target);
            Position = Target - Forward * distance;
        }

        /// <summary>
        /// Both distance setters assume Forward has unit length, as Refresh and the rotation
        /// methods leave it. This one moves Target; SetDistanceFromTarget moves Position.
        /// </summary>
        public void SetDistanceFromPosition(float distance)
        {
            Target = Position + Forward * distance;
        }

        public void SetDistanceFromTarget(float distance)
        {
            Position = Target - Forward * distance;
        }

        public override string ToString()
        {
            return string.Format("Camera pos:{0} tar:{1}", Position.ToString(), Target.ToString());
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            System.ICustomFormatter formatter;

            // A custom formatter supplied by the provider takes priority over the built-in
            // formats.
            if (formatProvider != null)
            {
                formatter = formatProvider.GetFormat(this.GetType()) as System.ICustomFormatter;

                if (formatter != null)
                {
                    return formatter.Format(format, this, formatProvider);
                }
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // A null or unknown format falls to the default branch and gives the same one-line
            // text as ToString(). The formats "pt", "ptu" and "nf" build multiline text, with each
            // line ending in a line break.
            switch (format)
            {
                case "n":
                case "G":
                    return this.ToString();

                case "pt":
                    sb.AppendLine(string.Format("Position : {0}", this.Position.ToString()));
                    sb.AppendLine(string.Format("Target   : {0}", this.Target.ToString()));
                    break;

                case "ptu":
                    sb.AppendLine(string.Format("Position : {0}", this.Position.ToString()));
                    sb.AppendLine(string.Format("Target   : {0}", this.Target.ToString()));
                    sb.AppendLine(string.Format("Up       : {0}", this.UpVector.ToString()));
                    break;

                case "nf":
                    sb.AppendLine(string.Format("Nearplane : {0:F2}", this.Nearplane));
                    sb.AppendLine(string.Format("Farplane  : {0:F2}", this.Farplane));
                    break;

                default:
                    return this.ToString();
            }

            return sb.ToString();
        }
    }
}
