/*
 * Holds one global static flag, off by default, for choosing the 3D model.
 */
namespace Entity
{
    internal static class Configuration
    {
        /// <summary>
        /// Unityちゃん3Dモデルを使用する場合はここをtrueにして
        /// </summary>
        public static bool UsingUnitychanFor3dModel = false;
    }
}
