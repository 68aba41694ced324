/*
 * Static voxel helpers that read and edit the shared cube's frame buffer directly, addressing a
 * voxel as level z, row y and bit x. shift moves the whole pattern one step along an axis by
 * copying each voxel from its neighbour with getvoxel and altervoxel, then clears the layer left
 * behind.
 */
namespace LeapCube
{
    public class Draw
    {
        Cube cube;

        public Draw()
        {
            // The reference is copied at construction, so it is null if a Draw is built before
            // Main creates the cube.
            cube = MainClass.cube;
        }

        public static bool getvoxel (int x, int y, int z)
        {
            // Out-of-range coordinates read as empty, which lets shift copy from one step past an
            // edge without an index error.
            if (x < 0 || x > 7 || y < 0 || y > 7 || z < 0 || z > 7)
                return false;
            if (((MainClass.cube.frameBuffer[z, y] & (1 << x)) > 0))
                return true;
            return false;
        }

        public static void shift(axis axis, int direction, int min, int max, bool stay)
        {
            if (min<0 || min>7 || min>max)
                min=0;
            if (max<0 || max>7 || max<min)
                max=7;

            int i;
            for (i=0; i<8; i++)
            {
                int j;

                // Direction -1 walks j up from 0 and copies each layer from the one above, so the
                // pattern moves toward 0; direction 1 walks down from 7.
                if (direction==-1)
                    j=i;

                else
                    j=7-i;

                for (int k=0; k<8; k++)
                {
                    for (int l=0; l<=max; l++)
                    {
                        int o;

                        if (direction==-1)
                            o=j+1;

                        else
                            o=j-1;

                        bool state;
                        if (axis==axis.AXIS_Z)
                        {
                            state = getvoxel(k, l, o);
                            // With stay, the min layer only gains voxels and never loses them, so
                            // whatever lands on it piles up there.
                            if (stay && j==min)
                            {
                                if (state==true)
                                    altervoxel(k, l, j, state);
                            }

                            else
                                altervoxel(k, l, j, state);
                        }

                        if (axis==axis.AXIS_Y)
                        {
                            state=getvoxel(k, o, l);
                            altervoxel(k, j, l, state);
                        }

                        if (axis==axis.AXIS_X)
                        {
                            state=getvoxel(o, l, k);
                            altervoxel(j, l, k, state);
                        }
                    }
                }
            }

            // Clears the vacated layer; for AXIS_Z this is level max with direction -1, and level
            // 0 with direction 1 when max is above 0.
            if (direction==-1)
                i=8;

            else
                i=0;

            for (int k=0; k<8; k++)
            {
                for (int l=0; l<8; l++)
                {
                    if (axis==axis.AXIS_Z)
                        MainClass.cube.frameBuffer[(i<max)?i:max, l]
                            &= (byte) ~(1<<k);

                    if (axis==axis.AXIS_Y)
                        MainClass.cube.frameBuffer[l, i] &= (byte) ~(1<<k);

                    if (axis==axis.AXIS_X)
                        MainClass.cube.frameBuffer[k, l] &= (byte) ~(1<<i);
                }
            }
        }

        public static void altervoxel (int x, int y, int z, bool state)
        {
            if (state==true)
                MainClass.cube.frameBuffer[z, y] |= (byte) (1<<x);

            else
                MainClass.cube.frameBuffer[z, y] &= (byte) ~(1<<x);
        }

        /// <summary>
        /// A z outside 0 to 7 is ignored.
        /// </summary>
        public static void setplane_z(int z)
        {
            if (z >= 0 && z < 8)
                for (int i = 0; i < 8; i++)
                    MainClass.cube.frameBuffer[z, i] = 0xff;
        }

        /**
        * Set all voxels in given z plane to 0.
        * @param z - Plane to clear.
        */
        public static void clearplane_z(int z)
        {
            if (z >= 0 && z < 8)
                for (int i=0; i<8; i++)
                    MainClass.cube.frameBuffer[z, i] = 0;
        }
    }
}
