// Stand-in for the Unity engine: UnityEngine.Rendering (graphics device types, shadow modes, ambient probe).
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Graphics APIs.
    /// </summary>
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21
    }

    /// <summary>
    /// Whether a renderer casts shadows.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    /// <summary>
    /// Light arriving from all directions, as spherical harmonics up to the second band: nine
    /// coefficients per colour channel.
    /// </summary>
    public struct SphericalHarmonicsL2
    {
        private float[] _coefficients;

        private float[] Coefficients
        {
            get { return _coefficients ?? (_coefficients = new float[27]); }
        }

        /// <summary>
        /// Coefficient of a colour channel (0 red, 1 green, 2 blue).
        /// </summary>
        public float this[int rgb, int coefficient]
        {
            get { return Coefficients[rgb * 9 + coefficient]; }
            set { Coefficients[rgb * 9 + coefficient] = value; }
        }

        public void Clear()
        {
            _coefficients = new float[27];
        }

        /// <summary>
        /// Adds light of one colour from every direction (the constant band only).
        /// </summary>
        public void AddAmbientLight(Color color)
        {
            // The constant basis function is 1 / (2 sqrt(pi)); a uniform radiance c projects to c * 2 sqrt(pi).
            float weight = 2f * Mathf.Sqrt(Mathf.PI);
            this[0, 0] += color.r * weight;
            this[1, 0] += color.g * weight;
            this[2, 0] += color.b * weight;
        }

        /// <summary>
        /// Adds light from one direction: the basis functions evaluated at that direction.
        /// </summary>
        public void AddDirectionalLight(Vector3 direction, Color color, float intensity)
        {
            Vector3 d = direction.normalized;
            float[] basis =
            {
                0.282095f,
                0.488603f * d.y,
                0.488603f * d.z,
                0.488603f * d.x,
                1.092548f * d.x * d.y,
                1.092548f * d.y * d.z,
                0.315392f * (3f * d.z * d.z - 1f),
                1.092548f * d.x * d.z,
                0.546274f * (d.x * d.x - d.y * d.y)
            };
            for (int i = 0; i < 9; i++)
            {
                this[0, i] += basis[i] * color.r * intensity;
                this[1, i] += basis[i] * color.g * intensity;
                this[2, i] += basis[i] * color.b * intensity;
            }
        }
    }
}
