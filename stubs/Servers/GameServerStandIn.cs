// Stand-in for the game's servers (remote config, community gallery, likes, comments, video lists and details,
// promotions). Not rebuilt: a small local server that keeps what it is sent in memory and serves the content of a
// data folder. Requests are routed by path (the engine stand-in's WWW sends every host here, keeping path+query).
// A finished album is "Approved" at once; Moderate stands in for the service's moderators.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Servers
{
	public class GameServerStandIn : HttpStandIn
	{
		const int AlbumPageSize = 20;
		const int ContentPageSize = 10;

		class Album
		{
			public string Id, UserId, Title, Description, Status, Reason;
			public List<string> Experiences = new List<string>(), SystemTags = new List<string>();
			public byte[] Image;
			public bool Finished;
			public DateTime Created;
		}

		class Comment
		{
			public string Text, UserId;
			public DateTime Created;
		}

		readonly string dataFolder;
		readonly object gate = new object();
		readonly List<Album> albums = new List<Album>();
		readonly Dictionary<string, int> likes = new Dictionary<string, int>();
		readonly Dictionary<string, List<Comment>> comments = new Dictionary<string, List<Comment>>();
		// Which user a csrf token belongs to, learnt from the album-create requests (they carry both).
		readonly Dictionary<string, string> tokenUsers = new Dictionary<string, string>();

		/// <param name="dataFolder">config.json, videos.json, promotions.json and files/; "{server}" in them
		/// becomes this server's Url.</param>
		public GameServerStandIn(string dataFolder = null)
		{
			this.dataFolder = dataFolder ?? DefaultDataFolder();
		}

		/// <summary>GAME_SERVER_DATA, else stubs/Servers/data found upward from the running program.</summary>
		public static string DefaultDataFolder()
		{
			string env = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
			if (!string.IsNullOrEmpty(env)) return env;
			for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
			{
				string candidate = Path.Combine(Path.Combine(Path.Combine(d.FullName, "stubs"), "Servers"), "data");
				if (Directory.Exists(candidate)) return candidate;
			}
			throw new DirectoryNotFoundException("no data folder for the server stand-in (set GAME_SERVER_DATA)");
		}

		/// <summary>A moderator's decision on an album (the service's people, not the game): e.g. "Rejected" with the
		/// reason shown to its author. Only "Approved" albums are in the public lists.</summary>
		public void Moderate(string albumId, string status, string reason)
		{
			lock (gate)
			{
				Album album = Find(albumId);
				if (album == null) throw new ArgumentException("no album " + albumId);
				album.Status = status;
				album.Reason = reason;
			}
		}

		JToken Data(string name)
		{
			string text = File.ReadAllText(Path.Combine(dataFolder, name)).Replace("{server}", Url);
			return JToken.Parse(text);
		}

		static HttpResponse Json(JToken json)
		{
			return HttpResponse.Text(200, json.ToString(Newtonsoft.Json.Formatting.None), "application/json; charset=utf-8");
		}

		static HttpResponse Error(int status, string message)
		{
			return HttpResponse.Text(status, new JObject { { "Message", message } }.ToString(), "application/json; charset=utf-8");
		}

		protected override HttpResponse Handle(HttpRequest r)
		{
			string p = r.Path;
			bool get = r.Method == "GET";
			Match m;
			lock (gate)
			{
				if (p.Contains("/applicationconfiguration/api/config/"))
				{
					HttpResponse config = Json(Data("config.json"));
					config.Headers["Cache-Control"] = "public, max-age=60";
					return config;
				}
				if (get && (m = Regex.Match(p, @"/files/([^/]+)$")).Success)
					return ServeFile(m.Groups[1].Value);
				if (get && (m = Regex.Match(p, @"/images/([^/]+)\.png$")).Success)
					return AlbumImage(m.Groups[1].Value);

				// video lists and details, promotions
				if (p.Contains("/contentpromotion/Video/"))
					return VideoCategories();
				if ((m = Regex.Match(p, @"/contentpromotion/category/(\d+)$")).Success)
					return VideoCategory(int.Parse(m.Groups[1].Value), r);
				if ((m = Regex.Match(p, @"/video\.json/([^/]+)$")).Success)
					return VideoDetail(m.Groups[1].Value);
				if (p.Contains("/contentpromotion/list-of-items/"))
					return Paged((JArray)Data("promotions.json")["Content"], r);

				// gallery
				if (p.EndsWith("/myalbums") && get)
					return MyAlbums(r);
				if (p.EndsWith("/albums"))
					return get ? Albums(r) : CreateAlbum(r);
				if ((m = Regex.Match(p, @"/albums/([^/]+)/(image|title|description|finish|experiences)$")).Success && !get)
					return UpdateAlbum(m.Groups[1].Value, m.Groups[2].Value, r);

				// likes and comments
				if ((m = Regex.Match(p, @"/objects/([^/]+)\.json$")).Success)
					return Json(new JObject { { "TotalLikes", LikesOf(m.Groups[1].Value) } });
				if (Regex.IsMatch(p, @"/likes/?$") && !get)
					return PostLike(r);
				if (p.EndsWith("/comments.json") && get)
					return Comments(r);
				if (p.EndsWith("/comments") && !get)
					return PostComment(r);
			}
			return Error(404, "no such resource: " + p);
		}

		HttpResponse ServeFile(string name)
		{
			string path = Path.Combine(Path.Combine(dataFolder, "files"), name);
			if (!File.Exists(path)) return Error(404, "no file " + name);
			string ext = Path.GetExtension(name).ToLowerInvariant();
			return new HttpResponse
			{
				Body = File.ReadAllBytes(path),
				ContentType = ext == ".png" ? "image/png" : ext == ".jpg" ? "image/jpeg" : ext == ".mp4" ? "video/mp4" : "text/plain"
			};
		}

		// ---- videos and promotions ----

		JArray VideoLists()
		{
			return (JArray)Data("videos.json")["PromotionLists"];
		}

		HttpResponse VideoCategories()
		{
			var lists = new JArray();
			JArray data = VideoLists();
			for (int i = 0; i < data.Count; i++)
				lists.Add(new JObject { { "HeaderText", data[i]["HeaderText"] }, { "Uri", Url + "/api/v1/contentpromotion/category/" + i } });
			return Json(new JObject { { "PromotionLists", lists } });
		}

		HttpResponse VideoCategory(int index, HttpRequest r)
		{
			JArray data = VideoLists();
			if (index >= data.Count) return Error(404, "no category " + index);
			var content = new JArray();
			foreach (JToken video in data[index]["Content"])
				content.Add(new JObject { { "Id", video["Id"] }, { "Title", video["Title"] }, { "ThumbnailUri", video["ThumbnailUri"] } });
			return Paged(content, r);
		}

		HttpResponse VideoDetail(string id)
		{
			foreach (JToken list in VideoLists())
				foreach (JToken video in list["Content"])
					if ((string)video["Id"] == id)
						return Json(video);
			return Error(404, "no video " + id);
		}

		/// <summary>A page ("page" query, from 1) of the items, and the link to the next.</summary>
		HttpResponse Paged(JArray items, HttpRequest r)
		{
			int page = PageOf(r, "page");
			var content = new JArray();
			for (int i = (page - 1) * ContentPageSize; i < items.Count && i < page * ContentPageSize; i++)
				content.Add(items[i]);
			string next = page * ContentPageSize < items.Count ? Url + r.Path + "?page=" + (page + 1) : "";
			return Json(new JObject { { "Content", content }, { "NextPage", next } });
		}

		static int PageOf(HttpRequest r, string key)
		{
			int page;
			string v = r.Q(key);
			return v != null && int.TryParse(v, out page) && page > 0 ? page : 1;
		}

		// ---- gallery ----

		Album Find(string id)
		{
			return albums.Find(a => a.Id == id);
		}

		string UserOf(HttpRequest r)
		{
			string token = r.Q("csrfToken"), user;
			return token != null && tokenUsers.TryGetValue(token, out user) ? user : null;
		}

		JObject AlbumJson(Album a)
		{
			var tags = new JArray();
			a.SystemTags.ForEach(t => tags.Add(t));
			var experiences = new JArray();
			a.Experiences.ForEach(e => experiences.Add(e));
			var images = new JArray();
			if (a.Image != null)
				images.Add(new JObject { { "ImageUrls", new JObject { { "Large", new JObject { { "Url", Url + "/images/" + a.Id + ".png" } } } } } });
			List<Comment> list;
			return new JObject
			{
				{ "Id", a.Id }, { "Title", a.Title }, { "Description", a.Description }, { "Reason", a.Reason },
				// The create request names only the user id, so that is the name this server knows.
				{ "UserName", a.UserId }, { "Status", a.Status },
				{ "Created", a.Created.ToString("yyyy-MM-ddTHH:mm:ssZ") },
				{ "SocialStatistics", new JObject { { "Likes", LikesOf(a.Id) }, { "Comments", comments.TryGetValue(a.Id, out list) ? list.Count : 0 } } },
				{ "SystemTags", tags }, { "Experiences", experiences }, { "Images", images }
			};
		}

		HttpResponse Albums(HttpRequest r)
		{
			string experience = r.Q("Experience"), system = r.Q("systemTag[]");
			List<Album> found = albums.FindAll(a => a.Finished && a.Status == "Approved"
				&& (experience == null || a.Experiences.Contains(experience))
				&& (system == null || a.SystemTags.Contains(system)));
			if (r.Q("Order") == "1")
				found.Sort((a, b) => LikesOf(b.Id).CompareTo(LikesOf(a.Id)));
			else
				found.Sort((a, b) => b.Created.CompareTo(a.Created));

			int page = PageOf(r, "Page");
			var items = new JArray();
			for (int i = (page - 1) * AlbumPageSize; i < found.Count && i < page * AlbumPageSize; i++)
				items.Add(AlbumJson(found[i]));
			int totalPages = Math.Max(1, (found.Count + AlbumPageSize - 1) / AlbumPageSize);
			return Json(new JObject { { "Items", items }, { "Page", page }, { "TotalPages", totalPages } });
		}

		HttpResponse MyAlbums(HttpRequest r)
		{
			string user = UserOf(r);
			if (user == null) return Error(401, "not signed in");
			var items = new JArray();
			foreach (Album a in albums)
				if (a.UserId == user && a.Finished)
					items.Add(AlbumJson(a));
			return Json(new JObject { { "Items", items }, { "Page", 1 }, { "TotalPages", 1 } });
		}

		HttpResponse CreateAlbum(HttpRequest r)
		{
			string token = r.Q("csrfToken");
			Dictionary<string, string> form = r.Form();
			string userId;
			if (string.IsNullOrEmpty(token) || !form.TryGetValue("userId", out userId) || userId.Length == 0)
				return Error(401, "not signed in");
			tokenUsers[token] = userId;
			var album = new Album
			{
				Id = Guid.NewGuid().ToString("N"), UserId = userId, Created = DateTime.UtcNow, Status = "PendingModeration"
			};
			string v;
			if (form.TryGetValue("Experiences[]", out v)) album.Experiences.Add(v);
			if (form.TryGetValue("SystemTags[]", out v)) album.SystemTags.Add(Uri.UnescapeDataString(v));
			albums.Add(album);
			return HttpResponse.Text(200, "\"" + album.Id + "\"", "application/json; charset=utf-8");
		}

		HttpResponse UpdateAlbum(string id, string what, HttpRequest r)
		{
			Album album = Find(id);
			if (album == null) return Error(404, "no album " + id);
			if (UserOf(r) != album.UserId) return Error(403, "not the owner");
			string text;
			switch (what)
			{
				case "image":
					album.Image = r.Body;
					break;
				case "title":
					album.Title = r.Form().TryGetValue("text", out text) ? text : "";
					break;
				case "description":
					album.Description = r.Form().TryGetValue("text", out text) ? text : "";
					break;
				case "finish":
					album.Finished = true;
					album.Status = "Approved";
					break;
				case "experiences":
					album.Experiences.Clear();
					if (r.Form().TryGetValue("Experiences[]", out text)) album.Experiences.Add(text);
					break;
			}
			return Json(new JObject { { "Id", id } });
		}

		HttpResponse AlbumImage(string id)
		{
			Album album = Find(id);
			if (album == null || album.Image == null) return Error(404, "no image " + id);
			return new HttpResponse { Body = album.Image, ContentType = "image/png" };
		}

		// ---- likes and comments ----

		int LikesOf(string id)
		{
			int n;
			return likes.TryGetValue(id, out n) ? n : 0;
		}

		HttpResponse PostLike(HttpRequest r)
		{
			if (string.IsNullOrEmpty(r.Q("csrfToken"))) return Error(401, "not signed in");
			string id;
			if (!r.Form().TryGetValue("Id", out id)) return Error(400, "no Id");
			likes[id] = LikesOf(id) + 1;
			return Json(new JObject { { "TotalLikes", likes[id] } });
		}

		HttpResponse PostComment(HttpRequest r)
		{
			if (string.IsNullOrEmpty(r.Q("csrfToken"))) return Error(401, "not signed in");
			Dictionary<string, string> form = r.Form();
			string id, text;
			if (!form.TryGetValue("ObjectId", out id) || !form.TryGetValue("Comment", out text)) return Error(400, "no ObjectId or Comment");
			List<Comment> list;
			if (!comments.TryGetValue(id, out list)) comments[id] = list = new List<Comment>();
			list.Add(new Comment { Text = text, UserId = UserOf(r) ?? "", Created = DateTime.UtcNow });
			return Json(new JObject { { "ObjectId", id } });
		}

		HttpResponse Comments(HttpRequest r)
		{
			List<Comment> list;
			var all = comments.TryGetValue(r.Q("objectId") ?? "", out list) ? new List<Comment>(list) : new List<Comment>();
			if (r.Q("SortDirection") == "Descending") all.Reverse();
			int page = PageOf(r, "page"), size;
			if (!int.TryParse(r.Q("pageSize"), out size) || size <= 0) size = 100;
			var items = new JArray();
			for (int i = (page - 1) * size; i < all.Count && i < page * size; i++)
				items.Add(new JObject { { "Created", all[i].Created.ToString("yyyy-MM-ddTHH:mm:ssZ") }, { "Text", all[i].Text }, { "UserId", all[i].UserId } });
			return Json(new JObject { { "Items", items } });
		}
	}
}
