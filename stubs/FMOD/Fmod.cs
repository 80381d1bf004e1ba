// Stand-in for the FMOD low-level namespace: the RESULT codes and the 3D attribute values the Studio calls take.
namespace FMOD
{
    public enum RESULT { OK = 0, ERR_INVALID_HANDLE = 30 }

    public partial struct VECTOR
    {
        public float x, y, z;
    }

    public partial struct ATTRIBUTES_3D
    {
        public VECTOR position, velocity, forward, up;
    }
}
