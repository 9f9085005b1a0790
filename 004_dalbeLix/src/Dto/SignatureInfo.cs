namespace dalbeLix.Dto
{
    // One signature box of a PDF: type 0 image and text, 1 image only, 2 text only, 3 image under the text,
    // 5 the signer's name and date at the lower left corner of the page.
    public class SignatureInfo
    {
        public int type { get; set; }
        public string image { get; set; }
        public string info { get; set; }
        public int page { get; set; }
        public int x { get; set; }
        public int y { get; set; }
        public int w { get; set; }
        public int h { get; set; }
        public string sigField { get; set; }
    }
}
