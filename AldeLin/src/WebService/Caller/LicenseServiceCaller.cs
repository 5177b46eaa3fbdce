/*
 * Posts SOAP envelopes to a fixed license service URL through the platform HTTP caller, either to
 * validate a license or to fetch a questionnaire. Each operation sends its own header set, whose
 * SOAPAction names that operation. Failures are logged, then converted by
 * SOAPCaller.ConvertWebExceptionReal unless a license check asks for the original exception.
 */
using System;
using System.Collections.Generic;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Caller
{
	public class LicenseServiceCaller
	{
		private const int TIME_OUT_SEC = 120;
		private const string URL = "https://license.example/Service.svc";

		private const string ACTION = "http://tempuri.org/IAldeLinService/validateLicense3";
		private const string QUESTION_ACTION = "http://tempuri.org/IAldeLinService/getQuestionaire";


		/// <summary>
		/// Passed on to every license server call.
		/// </summary>
		bool _IsConnectionReuseDisabled;

		Dictionary<string, string> _LicenseHttpHeaderParams = new Dictionary<string, string>
		{
			{"Content-Type", "text/xml;charset=utf-8"},
			{"Accept", "text/xml"},
			{"SOAPAction", "http://tempuri.org/IAldeLinService/validateLicense3"}
		};

		Dictionary<string, string> _QuestionnaireHttpHeaderParams = new Dictionary<string, string>
		{
			{"Content-Type", "text/xml;charset=utf-8"},
			{"Accept", "text/xml"},
			{"SOAPAction", "http://tempuri.org/IAldeLinService/getQuestionaire"}
		};


		public LicenseServiceCaller(bool isConnectionReuseDisabled)
		{
			_IsConnectionReuseDisabled = isConnectionReuseDisabled;
		}


		/// <summary>
		/// The server's response is discarded; success is the absence of an exception. With isCheck
		/// true the original exception is rethrown; otherwise it is converted with both flags
		/// false.
		/// </summary>
		public void ValidateLicense(string envelope, ServerCallType callType, bool isCheck)
		{
			try
			{
				MNPlatform.Inst.HttpCaller.CallLicenseServer(
					new HttpCallParams
					{
						Url = URL,
						MethodType = HttpMethodType.POST,
						HeaderParams = _LicenseHttpHeaderParams,
						ContentText = envelope,
						Timeout = TIME_OUT_SEC
					},
					callType,
					_IsConnectionReuseDisabled);
			}
			catch (Exception exc)
			{
				Trace.LogError(exc);
				if (isCheck)
				{
					throw exc;
				}
				throw SOAPCaller.ConvertWebExceptionReal(exc, false, false);
			}
		}

		public string GetQuestionnaire(string envelope)
		{
			try
			{
				// Uses a 5-second timeout instead of 120 and always the Normal call type,
				// returning the response text.
				return MNPlatform.Inst.HttpCaller.CallLicenseServer(
					new HttpCallParams
					{
						Url = URL,
						MethodType = HttpMethodType.POST,
						HeaderParams = _QuestionnaireHttpHeaderParams,
						ContentText = envelope,
						Timeout = 5
					},
					ServerCallType.Normal,
					_IsConnectionReuseDisabled);
			}
			catch (Exception exc)
			{
				Trace.LogError(exc);
				throw SOAPCaller.ConvertWebExceptionReal(exc, false, false);
			}
		}
	}
}
