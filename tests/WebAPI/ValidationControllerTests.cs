using System.Collections.Generic;
using System.Net;
using System.Web.Http.Results;
using Newtonsoft.Json.Linq;
using WelmeVio.BA.WebAPI.Controllers;
using WelmeVio.BA.WebAPI.Models;
using Xunit;
using ModelValidationResult = WelmeVio.BA.WebAPI.Models.ValidationResult;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// The console's validation request (POST api/v1/Validation): the validators named in the
	/// request are made by the validator factory (PhoneNumberValidator through the Ninject kernel)
	/// and each judges the model.
	/// </summary>
	public class ValidationControllerTests
	{
		static Answer Post(object model, params string[] validators)
		{
			var request = new ValidationRequest { Model = model, ValidatorsRequired = new List<string>(validators) };
			return new Answer(new ValidationController().Post(request));
		}

		[Fact]
		public void BadModelsAreJudgedInvalidWithTheValidatorsMessage()
		{
			var badNumber = Post(JObject.FromObject(new { SmsNumber = "call me" }), "PhoneNumberValidator").Results;
			Assert.False(badNumber[0].IsValid);
			Assert.Equal("SMS Number must be a mobile phone number, in digits, with an optional leading +.", badNumber[0].Message);

			var notSettings = Post("not a settings object", "PhoneNumberValidator").Results;
			Assert.False(notSettings[0].IsValid);
			Assert.Equal("Model must match 'CryptoSafeGuardSettings' schema", notSettings[0].Message);

			Assert.True(Post(JObject.FromObject(new { SmsNumber = "+44 7700 900123" }), "PhoneNumberValidator").Results[0].IsValid);
		}

		[Fact]
		public void AnUnknownValidatorRefusesTheWholeRequest()
		{
			var result = Assert.IsType<NegotiatedContentResult<OperationResult>>(Post(JObject.FromObject(new { SmsNumber = "123456" }), "PhoneNumberValidator", "NoSuchValidator").Result);
			Assert.Equal(HttpStatusCode.NotFound, result.StatusCode);
			Assert.Contains("NoSuchValidator", result.Content.Message);
		}

		class Answer
		{
			public readonly System.Web.Http.IHttpActionResult Result;
			public Answer(System.Web.Http.IHttpActionResult result) { Result = result; }
			public List<ModelValidationResult> Results
			{
				get { return Assert.IsType<OkNegotiatedContentResult<List<ModelValidationResult>>>(Result).Content; }
			}
		}
	}
}
