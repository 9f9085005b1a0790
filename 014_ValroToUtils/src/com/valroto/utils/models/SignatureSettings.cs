/*
 * Signature appearance record stored with MongoDB. Id is held as an ObjectId in the database but
 * exposed as a string, and a new record defaults to 100 by 30 on the first page, with the image
 * taken from OnePixelImage.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using ValroTo.Utils.STD.etc;

namespace com.valroto.utils.models
{
  public class SignatureSettings
  {
    public int XPos;
    public int YPos;
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }
    public string cuid = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description = string.Empty;
    public int Width = 100;
    public int Height = 30;
    public string SigImageB64 = OnePixelImage.IMAGE_B64_VALUE;
    public string page = "first";
  }
}
