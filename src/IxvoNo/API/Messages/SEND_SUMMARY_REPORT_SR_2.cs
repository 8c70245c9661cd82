/*
 * Turns a SummaryReportMail into one request. Each image is wrapped without a name, and the mail's
 * parts are matched against a parts list. The team logo is encoded as PNG, and everything is
 * written in a fixed order with the localization and renderer data as JSON text. The reply is a
 * single status byte.
 */
using System.Collections.Generic;
using System.IO;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;
	
	[AllowInState(ConnectionState.LoggedIn)]
	public class SEND_SUMMARY_REPORT_SR_2 : BaseMessage<ResponseT>
	{
		public SEND_SUMMARY_REPORT_SR_2(SummaryReportMail mail, SummaryReportPartsList partsList)
		{
			AttachmentNoName[] imageFiles = new AttachmentNoName[mail.imageFiles.Length];
			for (int i = 0; i < mail.imageFiles.Length; i++)
			{
				imageFiles[i] = new AttachmentNoName(mail.imageFiles[i]);
				if (mail.saveScreenshotCopyToAppFolder)
				{
					// This runs once per image, and only when the copy flag is set. Each copy is
					// named with a UTC timestamp to the second and the image's file name.
					File.WriteAllBytes(Path.Combine(Application.persistentDataPath, $"{System.DateTime.UtcNow:yyyyMMddHHmmss}_{mail.imageFiles[i].FileName}"), imageFiles[i].body);
				}
			}
			
			List<SummaryReportPartInfo> partInfoList = new List<SummaryReportPartInfo>();
			foreach (SummaryReportMail.PartInfo mailPart in mail.parts)
			{
				// Parts with no matching config are dropped. With three mail parts of which one is
				// unmatched, only two part infos are written.
				if (partsList.TryGetPartConfigById(mailPart.productId, mailPart.productOptionId, mailPart.productOptionValue, out SummaryReportPartsList.PartConfig partConfig))
				{
					partInfoList.Add(new SummaryReportPartInfo(partConfig, mailPart.quantity, mailPart.icon));
				}
			}
			
			FileWrapper teamLogo = FileWrapper.FromTexturePNG(mail.teamLogo.name, mail.teamLogo);

			// These writes set the packet layout, so reordering them changes what is sent.
			request = new Packet(ClientOpCode.OPCODE_SEND_SUMMARY_REPORT_SR_2, 1024 * 1024 * 10)
				.WriteText(mail.sender)
				.WriteText(mail.recipients)
				.WriteText(mail.subject)
				.WriteText(mail.bodyText)
				.WriteBoolean(mail.showTitlePage)
				.WriteBoolean(mail.showImagesPage)
				.WriteBoolean(mail.showPricesPage)
				.WriteText(mail.documentName)
				.Write(new AttachmentNoName(teamLogo))
				.WriteText(mail.pricesFormat)
				.WriteText(mail.weightsFormat)
				.WriteBoolean(mail.useImperialSizes)
				.WriteArray(imageFiles)
				.WriteArray(partInfoList.ToArray())
				.WriteText(JsonUtility.ToJson(mail.localization))
				.WriteBoolean(mail.useExternalRenderer)
				.WriteText(JsonUtility.ToJson(mail.externalRendererData)) as Packet;
		}
		
		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
		}
	}
}
