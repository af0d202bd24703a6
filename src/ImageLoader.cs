using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a picture from the web in an Image, e.g. an invitee's avatar. Each picture is downloaded
/// once into persistentDataPath (first as a .tmp file, renamed when complete) and read from there.
/// </summary>
public class ImageLoader
{
	public void LoadImage(string url, Image image)
	{
		string dir = Path.Combine(Application.persistentDataPath, "images");
		Directory.CreateDirectory(dir);
		string file = Path.Combine(dir, UtilTools.EncryptString(url) + ".png");
		APIRequest.Create().DownloadFile(url, file + ".tmp", null, (apiRequest, isSuccess, code, savePath) =>
		{
			if (!isSuccess)
			{
				Debug.LogError("LoadImage Error " + url + " " + savePath);
				return;
			}
			if (File.Exists(file + ".tmp"))
			{
				File.Move(file + ".tmp", file, true);
			}
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(File.ReadAllBytes(file));
			texture.name = Path.GetFileNameWithoutExtension(url);
			image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		});
	}
}
