// Stand-in for UnityEngine.SceneManagement: there is one scene, the one the host builds.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool valid;

        internal Scene(bool valid) { this.valid = valid; }

        public bool IsValid() => valid;
    }
}
