/*
 * Checks the ValroTo message and result types: JSON round trips through JSONHelper, the success
 * test and the reset of status replies, the text and API codes from ErrorCodeMapper, and the
 * "~"-separated text form of APIResult, which both APIResult classes parse and print alike.
 */
using ValroTo.Utils;
using ValroTo.Utils.ErrorCodes;
using Xunit;

namespace ValroToUtils.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void MessagesGoToJsonAndBack()
        {
            var request = new CRYPTO_SIGN_REQUEST { cuid = "signer1", tidx = 2, bufferin = new byte[] { 37, 80, 68, 70 }, sessionid = "s1" };
            var back = JSONHelper.FromJson<CRYPTO_SIGN_REQUEST>(JSONHelper.ToJson(request));
            // The strings and the int survive the round trip; the byte array is compared
            // separately.
            Assert.Equal(new object[] { "signer1", 2, "s1" }, new object[] { back.cuid, back.tidx, back.sessionid });
            Assert.Equal(request.bufferin, back.bufferin);

            var status = JSONHelper.FromJson<JSON_STATUS_REPLY>(JSONHelper.ToJson(new JSON_STATUS_REPLY { Version = "8" }));
            // A reply with only Version set counts as success.
            Assert.True(JSONHelper.IsSuccess(status));

            var reply = new STATUS_REPLY { returncode = API_RETURN_CODE.HSM_DEVICE_ERROR };
            Assert.False(JSONHelper.IsSuccess(reply));
            // Initialize turns an error reply back into a success.
            JSONHelper.Initialize(reply);
            Assert.True(JSONHelper.IsSuccess(reply));
        }

        [Fact]
        public void ErrorCodesGiveTextAndApiCodes()
        {
            var mapper = ErrorCodeMapper.getInstance();
            Assert.Equal("HSM Error", mapper.getErrorCode(GENERIC_CODE.HSM_ERROR_CODE));
            // The IL_he language still gives this English text.
            Assert.Equal("Wrong user PIN", mapper.getErrorCode(ErrorCodeMapper.LANGUAGE.IL_he, SPECIFIC_CODES.USER_AUTHENTICATION_WRONG_PIN));
            // A code without text comes back as its own name.
            Assert.Equal("GENERAL_ERROR", mapper.getErrorCode(GENERIC_CODE.GENERAL_ERROR));
            Assert.Equal("HSM_UNABLE_TO_LOGIN_TOKEN", mapper.getErrorCode(SPECIFIC_CODES.HSM_UNABLE_TO_LOGIN_TOKEN));
        }

        [Theory]
        [InlineData(SPECIFIC_CODES.HSM_UNABLE_TO_LOGIN_TOKEN, API_RETURN_CODE.WRONG_USER_PIN)]
        [InlineData(SPECIFIC_CODES.USER_NOT_FOUND, API_RETURN_CODE.UNKNOWN_ERROR)]
        public void SpecificCodesMapToApiCodes(SPECIFIC_CODES code, API_RETURN_CODE expected)
        {
            Assert.Equal(expected, ErrorCodeMapper.ToAPICode(code));
        }

        [Fact]
        public void ResultsGoToTextAndBack()
        {
            var result = new APIResult(SPECIFIC_CODES.USER_NOT_FOUND, "no user", "alice");
            result.setConfigString("cfg");
            var text = result.getResultString();
            // The fields are code number, description, value and config, joined by "~".
            Assert.Equal((int)SPECIFIC_CODES.USER_NOT_FOUND + "~no user~alice~cfg", text);

            var back = new APIResult(text);
            // The other APIResult class parses the same text and prints the same strings.
            var other = new ValroTo.Util.APIResult(text);
            Assert.Equal(text, back.getResultString());
            Assert.Equal(text, other.getResultString());
            Assert.False(other.IsSuccess());
            Assert.Equal("API Result: [Code=USER_NOT_FOUND],[Description=no user],[Value=alice],[Config=cfg]", back.ToString());
            Assert.Equal(back.ToString(), other.ToString());
            // ToStringNoValue masks the value with asterisks and has no Config part when none was
            // set.
            Assert.Equal("API Result: [Code=RV_SUCCESS],[Description=Operation Success],[Value=*******]", APIResult.getSuccessResult("v").ToStringNoValue());
            // A null value prints as "null".
            Assert.Contains("[Value=null]", new APIResult(SPECIFIC_CODES.GENERAL_ERROR, "d", null).ToString());
        }

        [Fact]
        public void ExtendedResultsTellSuccess()
        {
            var error = APIResultHelper.GetGeneralErrorResult("disk full");
            Assert.False(error.IsSuccess());
            Assert.Equal("API Extended Result: [Generic Code=GENERAL_ERROR],[Specific Code: GENERAL_ERROR],[Description=disk full]", error.ToString());
            // A success generic code paired with a non-success specific code is not a success
            // until SetSuccess is called.
            var half = APIResultHelper.Instanciate(GENERIC_CODE.RV_SUCCESS, SPECIFIC_CODES.HSM_IS_DOWN, "");
            Assert.False(half.IsSuccess());
            half.SetSuccess();
            Assert.True(half.IsSuccess());
        }
    }
}
