namespace RenvaTec
{
    /// <summary>
    /// Image used for a visible signature appearance
    /// </summary>
    public interface IImage
    {
        /// <summary>
        /// Set the image bytes
        /// </summary>
        /// <param name="image">The image in bytes</param>
        void SetImage(byte[] image);
    }
}
