using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 31 (gallery, comments, likes): albums listed by recent, by likes and the user's own (with the moderation
// badges), the detail view, a rejected album deleted (only it offers delete), a comment posted and listed, a like
// counted; then the rules they rest on: the sign-in gates, a server error shown (a comment it failed not shown as
// posted), albums of another system left out, dates in the language.
[Collection("Engine")]
public class GalleryTest : MediaScene
{
	/// <summary>Albums made before the gallery opens, through the game's own client (an older and a newer one).</summary>
	string Publish(string title)
	{
		LegoApi api = LegoApi.instance;
		File.WriteAllBytes(Path.Combine(DataPath, "ship.png"), new Texture2D(4, 2).EncodeToPNG());
		bool published = false;
		LegoApi.OnPublishCompleteEvent done = () => published = true;
		api.OnPublishComplete += done;
		api.publishPhoto("/ship.png", title, title + " flies");
		CoreScene.Until(() => published);
		api.OnPublishComplete -= done;
		// The servers stand-in dates albums to the second: the next one is newer.
		Thread.Sleep(1100);
		return title;
	}

	static string[] Titles(Gallery gallery)
	{
		return Array.ConvertAll(Thumbs(gallery), t => t.textTitle.text);
	}

	static void Pick(DropdownButton dropdown, int index)
	{
		dropdown.GetComponent<Button>().onClick.Invoke();
		dropdown.transform.Find("Dropdown List").GetChild(index).GetComponent<Button>().onClick.Invoke();
	}

	static bool Loaded(Gallery gallery, int count)
	{
		GalleryThumb[] thumbs = Thumbs(gallery);
		return thumbs.Length == count && Array.TrueForAll(thumbs, t => t != null && t.thumbNail.enabled) && !LegoApi.instance.loadingCanvas.activeSelf;
	}

	[Fact]
	public void AlbumsAreListedByRecentByLikesAndMine()
	{
		SignIn(StartServices());
		StartApi();
		Publish("Old");
		Publish("New");
		Server.Moderate(IdOf(Publish("Bad")), "Rejected", "Not a ship");
		bool liked = false;
		LegoApi.instance.OnPostedLike += () => liked = true;
		LegoApi.instance.postLike(IdOf("Old"), "Album");
		CoreScene.Until(() => liked);

		Gallery gallery = OpenGallery();
		CoreScene.Until(() => Loaded(gallery, 2));
		Assert.Equal(new[] { "New", "Old" }, Titles(gallery));
		Assert.Equal("1", Thumbs(gallery)[1].likeButton.textLikes.text);
		Assert.Equal("RECENT", gallery.dropdown.label.text);

		Pick(gallery.dropdown, 1);
		CoreScene.Until(() => Loaded(gallery, 2) && Titles(gallery)[0] == "Old");
		Assert.Equal(new[] { "Old", "New" }, Titles(gallery));

		Pick(gallery.dropdown, 2);
		CoreScene.Until(() => Loaded(gallery, 3));
		Assert.Equal(new[] { "Old", "New", "Bad" }, Titles(gallery));
		GalleryThumb bad = Thumbs(gallery)[2];
		Assert.True(bad.rejectedDisplay.activeSelf);
		Assert.False(bad.likeButton.gameObject.activeSelf);
		Assert.False(gallery.dropdownFaded.activeSelf);

		// Recent again clears the thumbs: my albums are fetched anew the next time.
		Pick(gallery.dropdown, 0);
		CoreScene.Until(() => Loaded(gallery, 2));
		Pick(gallery.dropdown, 2);
		CoreScene.Until(() => Loaded(gallery, 3));
	}

	/// <summary>The id of the user's album with this title.</summary>
	static string IdOf(string title)
	{
		GalleryItem found = null;
		LegoApi.OnGetMyAlbumsEvent got = items => found = items.Find(i => i.title == title);
		LegoApi.instance.OnGetMyAlbums += got;
		LegoApi.instance.getMyAlbums();
		CoreScene.Until(() => found != null);
		LegoApi.instance.OnGetMyAlbums -= got;
		return found.id;
	}

	[Fact]
	public void DetailDeletesARejectedAlbumAndTakesCommentsAndLikes()
	{
		SignIn(StartServices());
		StartApi();
		Publish("Good");
		Server.Moderate(IdOf(Publish("Bad")), "Rejected", "Not a ship");
		PlayerPrefs.SetInt(Gallery.KEY_SHOW_MYUPLOADS, 1);
		Gallery gallery = OpenGallery();
		CoreScene.Until(() => Loaded(gallery, 2));

		GalleryThumb bad = Thumbs(gallery)[1];
		bad.clickThumb();
		Assert.True(gallery.detailView.activeSelf);
		Assert.Same(bad.thumbNail.texture, gallery.detailImage.texture);
		Assert.False(gallery.detailLikes.activeSelf);
		Assert.EndsWith(" : Not a ship", gallery.rejectedText.text);
		Assert.True(gallery.btnDeleteRejected.activeSelf);
		// Closed, then an approved album's detail: no delete there.
		gallery.hideDetail();
		Thumbs(gallery)[0].clickThumb();
		Assert.False(gallery.btnDeleteRejected.activeSelf);
		bad.clickThumb();
		gallery.showDeleteConfirmation();
		gallery.deleteRejectedImage();
		CoreScene.Until(() => !gallery.detailView.activeSelf);
		EngineHost.Step();
		Assert.Equal(new[] { "Good" }, Titles(gallery));

		GalleryThumb good = Thumbs(gallery)[0];
		good.clickThumb();
		Assert.True(gallery.detailComments.activeSelf);
		Assert.False(gallery.rejectedPanel.activeSelf);
		gallery.showDetailInfo();
		Assert.Equal("Good flies", gallery.detailText.text);
		Assert.Equal("pub-7", gallery.detailAuthor.text);
		Assert.Equal(DateTime.Now.ToString("dd MMM yyyy", new System.Globalization.CultureInfo("en-US")), gallery.detailDate.text);

		GalleryComments comments = gallery.galleryComments;
		comments.showComments();
		CoreScene.Until(() => comments.commentsCanvas.activeSelf);
		Assert.Equal(0, comments.commentContainer.childCount);
		comments.showPostComments();
		comments.updateCommentField();
		Assert.False(comments.btnSubmitComment.interactable);
		comments.inputComment.text = "Nice wings";
		comments.updateCommentField();
		comments.submitComment();
		CoreScene.Until(() => comments.commentPostedText.activeSelf);
		Assert.Equal("", comments.inputComment.text);
		comments.showComments();
		CoreScene.Until(() => comments.commentContainer.childCount == 1);
		Assert.Equal("Nice wings", comments.commentContainer.GetComponentInChildren<GalleryComment>().textComment.text);

		gallery.detailLikeButton.GetComponent<Button>().onClick.Invoke();
		CoreScene.Until(() => gallery.detailLikeButton.likes == 1);
		Assert.Equal("1", gallery.detailLikeButton.textLikes.text);
	}
	[Fact]
	public void AServerErrorIsShownAndAlbumsOfAnotherSystemAreLeftOut()
	{
		SignIn(StartServices());
		StartApi();
		Publish("Mine");
		// The same user and experience under another system tag: the client leaves the album out.
		PlayerPrefs.SetString("KEY_SYSTEM", "another-app");
		PlayerPrefs.SetInt(Gallery.KEY_SHOW_MYUPLOADS, 1);
		Gallery gallery = OpenGallery();
		EngineHost.Step();
		CoreScene.Until(() => !LegoApi.instance.loadingCanvas.activeSelf);
		Assert.Empty(Thumbs(gallery));
		Assert.False(LegoApi.instance.errorCanvas.activeSelf);

		Server.Stop();
		Pick(gallery.dropdown, 0);
		CoreScene.Until(() => LegoApi.instance.errorCanvas.activeSelf);
		Assert.False(LegoApi.instance.loadingCanvas.activeSelf);
		Assert.True(LegoApi.instance.droidBackgroundError.gameObject.activeSelf);
		Assert.Empty(Thumbs(gallery));
		// A comment the server never took is not shown as posted.
		gallery.galleryComments.inputComment.text = "Lost";
		gallery.galleryComments.submitComment();
		Assert.True(LegoApi.instance.loadingCanvas.activeSelf);
		CoreScene.Until(() => LegoApi.instance.errorCanvas.activeSelf);
		EngineHost.Run(5);
		Assert.False(gallery.galleryComments.commentPostedText.activeSelf);
	}

	[Fact]
	public void ServerDatesAreShownInTheGameLanguage()
	{
		LocalizationManager.Instance.importCSVData("Key;English [en-US];German [de];Chinese [zh-CN]\nX;x;x;x\n");
		LocalizationManager.Instance.setCurrentLanguage("de");
		Assert.Equal("05 M\u00e4r 2016", LegoApi.formatServerDate("2016-03-05T10:20:30Z"));
		// A date the client cannot read shows as the first day of year 1.
		Assert.Equal("01 Jan 0001", LegoApi.formatServerDate("soon"));
		LocalizationManager.Instance.setCurrentLanguage("zh-cn");
		Assert.Equal("05 3\u6708 2016", LegoApi.formatServerDate("2016-03-05T10:20:30Z"));
	}
}
