namespace IxvaZa.Graphics
{
    /// <summary>
    /// What Herpes names of a light module: it picks its lights in FindLights and uploads them in
    /// PrepareLights before a draw. Herpes keeps these in an array that nothing fills, so no
    /// module is ever made and neither call runs; they do nothing.
    /// </summary>
    public class LightShaderModule
    {
        public void FindLights()
        {
        }

        public void PrepareLights()
        {
        }
    }
}
