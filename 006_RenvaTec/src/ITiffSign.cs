using System;
using System.Collections.Generic;

namespace RenvaTec
{
    /// <summary>
    /// Interface to deal with signatures in TIFF files.
    /// </summary>
    public interface ITiffSign
    {

        /// <summary>
        /// Sign a tiff file with the image displayed in the given signature.
        /// </summary>
        /// <param name="tiff">The tiff (in bytes) to sign.</param>
        /// <param name="image">The image (in bytes) to insert into the given tiff.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <returns>The main result and the bytes that represent the signed tiff document.</returns>
        (CTResult, byte[]) Sign(byte[] tiff, byte[] image, int width, int height, Func<byte[], SignHashResult> signHashDelegate);

        /// <summary>
        /// Verifies the signed TIFF and returns a list of results for each signature.
        /// </summary>
        /// <param name="tiff">The signed tiff file.</param>
        /// <returns>The list of results.</returns>
        List<VerificationResult> VerifySignature(byte[] tiff);
    }
}
