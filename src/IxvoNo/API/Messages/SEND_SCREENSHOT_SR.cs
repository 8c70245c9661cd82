/*
 * Packs a ScreenshotMail into one request. The image is wrapped as an Attachment and, if the mail
 * asks for it, a local copy is saved. The mail fields and the JSON-serialized renderer data then
 * follow in a fixed order, and the reply is a single status byte.
 */
using System;
using System.IO;
using UnityEngine;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
	using ResponseT = API.Types.Empty;
	
	/// <summary>
	/// Sends screenshot
	/// Request: sender, subject, body text, image file, external renderer flag and data
	/// Response: none
	/// </summary>
	[AllowInState(ConnectionState.LoggedIn)]
	public class SEND_SCREENSHOT_SR : BaseMessage<ResponseT>
	{
		public SEND_SCREENSHOT_SR(ScreenshotMail mail)
		{
			var attachment = new Attachment(mail.imageFile);
			if (mail.saveScreenshotCopyToAppFolder)
			{
				// The copy goes to Unity's persistent data folder under a name made of a UTC
				// timestamp to the second, an underscore and the image's file name.
				File.WriteAllBytes(Path.Combine(Application.persistentDataPath, $"{DateTime.UtcNow:yyyyMMddHHmmss}_{mail.imageFile.FileName}"), attachment.body);
			}

			request = new Packet(ClientOpCode.OPCODE_SEND_SCREENSHOT_SR, 1024 * 1024 * 8)
				.WriteText(mail.sender)
				.WriteText(mail.subject)
				.WriteText(mail.bodyText)
				.Write(attachment)
				.WriteBoolean(mail.useExternalRenderer)
				.WriteText(JsonUtility.ToJson(mail.externalRendererData)) as Packet;
		}

		protected override void PacketToRX(Packet packet, out ResponseT response, out ServerError error)
		{
			error = (ServerError) packet.ReadByte();
		}
	}
}
