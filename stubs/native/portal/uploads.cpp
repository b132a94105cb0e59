// Stand-in for the maker's portal.dll: the upload portals (Facebook posts, albums and photos; Picasa albums
// and photos; YouTube and Dailymotion videos; the form-post host) on the server named by PORTAL_SERVER,
// and the lists, albums, photos, posts, videos and HTTP answers they hand out.
#include "portal.h"

using namespace portal;

namespace {

class List : public Items {};

// An album or a photo: {id, name, created_time, updated_time}.
class Item : public peru::Object {
public:
    explicit Item(const Json& j)
        : id(j["id"].str()), name(j["name"].str()), created(j["created_time"].integer()),
          modified(j["updated_time"].integer()) {}
    std::string id, name;
    int64_t created, modified;
};

class Album : public Item {
public:
    using Item::Item;
};

class Photo : public Item {
public:
    using Item::Item;
};

class Post : public peru::Object {
public:
    explicit Post(const Json& j) : created(j["created_time"].integer()), updated(j["updated_time"].integer()) {
        for (const char* key : {"id", "message", "picture", "link", "caption", "name", "description", "icon", "type"})
            text[key] = j[key].str();
    }
    std::map<std::string, std::string> text;
    int64_t created, updated;
};

// Posts of a profile's feed, page by page.
class PostsResult : public Items {
public:
    bool fetch() {
        Json answer;
        if (!requestJson("GET", url + "?page=" + std::to_string(pages), answer)) return false;
        for (const Json& post : answer["data"].items) items.push_back(new Post(post));
        pages++;
        return true;
    }
    std::string url;
    int pages = 0;
};

class Video : public peru::Object {
public:
    std::string id;
};

class HttpResponse : public peru::Object {
public:
    int status = 0;
    std::string body;
};

std::string text(const char16_t* s, const char* fallback = "") {
    std::string t = peru::utf8(s);
    return t.empty() ? fallback : t;
}

template <class T> void* fetch(const std::string& method, const std::string& url, const Form* form = nullptr) {
    Json answer;
    return requestJson(method, url, answer, form) ? static_cast<peru::Object*>(new T(answer)) : nullptr;
}

void* albumList(const std::string& url) {
    Json answer;
    if (!requestJson("GET", url, answer)) return nullptr;
    List* list = new List();
    for (const Json& album : answer["data"].items) list->items.push_back(new Album(album));
    return static_cast<peru::Object*>(list);
}

char16_t* itemText(void* h, bool name) {
    Item* i = peru::as<Item>(h);
    return i ? newText(name ? i->name : i->id) : nullptr;
}

int64_t itemTime(void* h, bool created) {
    Item* i = peru::as<Item>(h);
    return i ? (created ? i->created : i->modified) : 0;
}

char16_t* postText(void* h, const char* key) {
    Post* p = peru::as<Post>(h);
    return p ? newText(p->text[key]) : nullptr;
}

}  // namespace

// List, Album, Photo, Post

PERU_EXPORT int32_t PORTAL_ListGetCount(void* h) { return itemCount<List>(h); }
PERU_EXPORT void* PORTAL_ListGetAt(void* h, int32_t i) { return itemAt<List>(h, i); }

PERU_EXPORT char16_t* PORTAL_AlbumGetId(void* h) { return itemText(h, false); }
PERU_EXPORT char16_t* PORTAL_AlbumGetName(void* h) { return itemText(h, true); }
PERU_EXPORT int64_t PORTAL_AlbumGetModifiedTime(void* h) { return itemTime(h, false); }
PERU_EXPORT int64_t PORTAL_AlbumGetCreatedTime(void* h) { return itemTime(h, true); }
PERU_EXPORT char16_t* PORTAL_PhotoGetId(void* h) { return itemText(h, false); }
PERU_EXPORT char16_t* PORTAL_PhotoGetName(void* h) { return itemText(h, true); }
PERU_EXPORT int64_t PORTAL_PhotoGetModifiedTime(void* h) { return itemTime(h, false); }
PERU_EXPORT int64_t PORTAL_PhotoGetCreatedTime(void* h) { return itemTime(h, true); }

PERU_EXPORT char16_t* PORTAL_Post_GetId(void* h) { return postText(h, "id"); }
PERU_EXPORT char16_t* PORTAL_Post_GetMessage(void* h) { return postText(h, "message"); }

PERU_EXPORT int64_t PORTAL_Post_GetCreationTime(void* h) {
    Post* p = peru::as<Post>(h);
    return p ? p->created : 0;
}

PERU_EXPORT int64_t PORTAL_Post_GetUpdateTime(void* h) {
    Post* p = peru::as<Post>(h);
    return p ? p->updated : 0;
}

// Facebook

PERU_EXPORT void* PORTAL_Facebook_getPosts(void* h) {
    Portal* p = portalOf(h, Kind::Facebook);
    if (!p) return nullptr;
    PostsResult* result = new PostsResult();
    result->url = p->uri() + "me/feed";
    if (!result->fetch()) {
        result->release();
        return nullptr;
    }
    return static_cast<peru::Object*>(result);
}

PERU_EXPORT int32_t PORTAL_Facebook_GetPostsResult_fetchNextPage(void* h) {
    PostsResult* r = peru::as<PostsResult>(h);
    return r && r->fetch() ? 1 : 0;
}

PERU_EXPORT int32_t PORTAL_Facebook_GetPostsResult_getPostCount(void* h) { return itemCount<PostsResult>(h); }
PERU_EXPORT void* PORTAL_Facebook_GetPostsResult_getPost(void* h, int32_t i) { return itemAt<PostsResult>(h, i); }

PERU_EXPORT void* PORTAL_Facebook_CreateAlbum(void* h, const char16_t* message, const char16_t* profileId) {
    Portal* p = portalOf(h, Kind::Facebook);
    if (!p) return nullptr;
    return fetch<Album>("POST", p->uri() + peru::urlEncode(text(profileId, "me")) + "/albums?message=" +
                                    peru::urlEncode(text(message)));
}

PERU_EXPORT void* PORTAL_Facebook_GetAlbumList(void* h, const char16_t* profileId) {
    Portal* p = portalOf(h, Kind::Facebook);
    return p ? albumList(p->uri() + peru::urlEncode(text(profileId, "me")) + "/albums") : nullptr;
}

PERU_EXPORT void* PORTAL_Facebook_UploadPhoto(void* h, const char16_t* fileUri, const char16_t* message,
                                              const char16_t* albumId) {
    Portal* p = portalOf(h, Kind::Facebook);
    if (!p) return nullptr;
    Form form{{{"message", text(message)}}, text(fileUri)};
    return fetch<Photo>("POST", p->uri() + peru::urlEncode(text(albumId)) + "/photos", &form);
}

PERU_EXPORT int32_t PORTAL_Facebook_FacebookPost_IsFacebookPost(void* h) { return peru::as<Post>(h) ? 1 : 0; }
PERU_EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetPictureURI(void* h) { return postText(h, "picture"); }
PERU_EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetLinkURI(void* h) { return postText(h, "link"); }
PERU_EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetCaption(void* h) { return postText(h, "caption"); }
PERU_EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetName(void* h) { return postText(h, "name"); }
PERU_EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetDescription(void* h) { return postText(h, "description"); }
PERU_EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetIconURI(void* h) { return postText(h, "icon"); }
PERU_EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetType(void* h) { return postText(h, "type"); }

// Picasa

PERU_EXPORT void* PORTAL_Picasa_CreateAlbum(void* h, const char16_t* title, const char16_t* description) {
    Portal* p = portalOf(h, Kind::Picasa);
    if (!p) return nullptr;
    return fetch<Album>("POST", p->uri() + "albums?title=" + peru::urlEncode(text(title)) + "&description=" +
                                    peru::urlEncode(text(description)));
}

PERU_EXPORT void* PORTAL_Picasa_GetAlbumList(void* h) {
    Portal* p = portalOf(h, Kind::Picasa);
    return p ? albumList(p->uri() + "albums") : nullptr;
}

PERU_EXPORT void* PORTAL_Picasa_UploadPhoto(void* h, const char16_t* fileUri, const char16_t* title,
                                            const char16_t* description, const char16_t* albumId) {
    Portal* p = portalOf(h, Kind::Picasa);
    if (!p) return nullptr;
    Form form{{{"title", text(title)}, {"description", text(description)}}, text(fileUri)};
    return fetch<Photo>("POST", p->uri() + "albums/" + peru::urlEncode(text(albumId)) + "/photos", &form);
}

// YouTube, Dailymotion, form post

PERU_EXPORT void* PORTAL_Youtube_uploadVideo(void* h, const char16_t* fileUri, const char16_t* message,
                                             const char16_t* description, const char16_t** tags, int32_t tagCount) {
    Portal* p = portalOf(h, Kind::Youtube);
    if (!p) return nullptr;
    std::string joined;
    for (int32_t i = 0; i < tagCount; i++) joined += (i ? "," : "") + text(tags[i]);
    Form form{{{"title", text(message)}, {"description", text(description)}, {"tags", joined}}, text(fileUri)};
    Json answer;
    if (!requestJson("POST", p->uri() + "videos", answer, &form)) return nullptr;
    Video* video = new Video();
    video->id = answer["id"].str();
    return static_cast<peru::Object*>(video);
}

PERU_EXPORT int32_t PORTAL_Dailymotion_uploadVideo(void* h, const char16_t* fileUri, const char16_t* message,
                                                   const char16_t* description) {
    Portal* p = portalOf(h, Kind::Dailymotion);
    if (!p) return 0;
    Form form{{{"title", text(message)}, {"description", text(description)}}, text(fileUri)};
    Json answer;
    return requestJson("POST", p->uri() + "videos", answer, &form) ? 1 : 0;
}

// Posts the file to ParamLoginHostURI, else to <PORTAL_SERVER>/formpost; any HTTP answer is handed back.
PERU_EXPORT void* PORTAL_AshFormPost_uploadItem(void* h, const char16_t* fileUri) {
    Portal* p = portalOf(h, Kind::AshFormPost);
    if (!p) return nullptr;
    Form form{{}, text(fileUri)};
    peru::HttpResponse answer = send("POST", p->uri(), &form);
    if (answer.status == 0) return nullptr;
    HttpResponse* response = new HttpResponse();
    response->status = answer.status;
    response->body = answer.body;
    return static_cast<peru::Object*>(response);
}

PERU_EXPORT char16_t* PORTAL_HttpResponse_getResponseAsString(void* h) {
    HttpResponse* r = peru::as<HttpResponse>(h);
    return r ? newText(r->body) : nullptr;
}

PERU_EXPORT int32_t PORTAL_HttpResponse_getHttpStatusCode(void* h) {
    HttpResponse* r = peru::as<HttpResponse>(h);
    return r ? r->status : 0;
}
