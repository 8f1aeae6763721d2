namespace Game.VO.FacebookResponseDataElements
{
	/// <summary>
	/// The Graph API's answer to "me" with the id and the picture.
	/// </summary>
	public class ResponseUserInfo
	{
		public class PictureData
		{
			public string url = string.Empty;
		}

		public class Picture
		{
			public PictureData data = new PictureData ();
		}

		public string id = string.Empty;
		public Picture picture = new Picture ();
	}
}
