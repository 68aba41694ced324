/*
 * Rotates mesh vertices for drawing. One overload turns a vertex about a single axis by an angle
 * in degrees. The other chains the X, then Y, then Z rotations, so its result depends on that
 * order.
 */
using System;
namespace LeapCube
{
    public enum axis {AXIS_X, AXIS_Y, AXIS_Z};

    public class Graphx3D
    {
        public Graphx3D()
        {
        }

        public static Vertex Rotate(Vertex v, axis axis, float angle)
        {
            // Converts degrees to radians, so 90 becomes π/2; with 90 about X, (0, 1, 0) becomes
            // about (0, 0, 1).
            angle = (float) (angle * Math.PI * (1f / 180));
            Vertex vReturn;
            if (axis == axis.AXIS_X)
            {
                vReturn = new Vertex(v.x, (float) (Math.Cos(angle) * v.y - Math.Sin(angle) * v.z), (float) (Math.Sin(angle) * v.y + Math.Cos(angle) * v.z));
            }
            else if (axis == axis.AXIS_Y)
            {
                // The Y and Z cases subtract 1 from the two turned components first and do not add
                // it back, so the rotation acts on the point offset by −1.
                vReturn = new Vertex((float) (Math.Cos(angle) * (v.x - 1) + Math.Sin(angle) * (v.z - 1)), v.y, (float) (-Math.Sin(angle) * (v.x - 1) + Math.Cos(angle) * (v.z - 1)));
            }
            else if (axis == axis.AXIS_Z)
            {
                vReturn = new Vertex((float) (Math.Cos(angle) * (v.x - 1) - Math.Sin(angle) * (v.y - 1)), (float) (Math.Sin(angle) * (v.x - 1) + Math.Cos(angle) * (v.y - 1)), v.z);
            }
            else
            {
                vReturn = new Vertex(0, 0, 0);
            }
            return vReturn;
        }

        public static Vertex Rotate(Vertex v, Vertex rot)
        {
            Vertex vReturn;
            vReturn = Rotate(v, axis.AXIS_X, rot.x);
            vReturn = Rotate(vReturn, axis.AXIS_Y, rot.y);
            vReturn = Rotate(vReturn, axis.AXIS_Z, rot.z);
            return vReturn;
        }

    }
}
