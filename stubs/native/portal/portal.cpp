// Stand-in for the maker's portal.dll: the portal manager (portal kinds, creation, last error), the
// portal calls every kind shares, sign-in (always signed in, no window) and requests to the server.
#include "portal.h"

#include <cctype>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <random>
#include <sstream>

using namespace portal;

namespace {

const char* const names[] = {"freedb", "discogs", "facebook", "picasa", "ashformpost", "youtube", "dailymotion"};
const int portalCount = 7;

std::mutex errorLock;
int errorCode = NO_ERROR;
std::string errorMessage, errorType;
std::u16string productNumber, languagePath, language;

const char* const errorNames[] = {"PORTAL_NOERROR", "INTERNAL", "CREATING_PORTAL", "LOGIN_FAILED",
                                  "OAUTH_DEVELOPERKEY_MISSING", "OAUTH_CALLBACK_URL_MISSING",
                                  "OAUTH_REQUEST_FAILED", "OAUTH_AUTHORIZE_FAILED", "REQUEST_FAILED"};

std::string lower(std::string s) {
    for (char& c : s) c = char(tolower((unsigned char)c));
    return s;
}

void* create(int index) {
    if (index < 0 || index >= portalCount) {
        setError(CREATING_PORTAL, "no portal " + std::to_string(index));
        return nullptr;
    }
    return static_cast<peru::Object*>(new Portal(Kind(index)));
}

int isKind(void* handle, Kind kind) { return portalOf(handle, kind) ? 1 : 0; }

Portal* anyPortal(void* handle) { return peru::as<Portal>(handle); }

}  // namespace

namespace portal {

Portal::~Portal() {
    if (fileSystem) fileSystem->release();
}

std::string Portal::name() const { return names[int(kind)]; }

std::string Portal::uri() const {
    if (kind == Kind::FreeDB) {
        const char* server = getenv("FREEDB_SERVER");
        return server ? server : "";
    }
    if (kind == Kind::AshFormPost) {
        std::string host = param(PARAM_LOGIN_HOST_URI);
        return host.empty() ? serverUrl("formpost") : host;
    }
    std::string url = serverUrl(name());
    return url.empty() ? url : url + "/";
}

std::string Portal::param(int name) const {
    auto it = params.find(name);
    return it == params.end() ? std::string() : peru::utf8(it->second);
}

Portal* portalOf(void* handle, Kind kind) {
    Portal* p = peru::as<Portal>(handle);
    return p && p->kind == kind ? p : nullptr;
}

void setError(Error code, const std::string& message) {
    std::lock_guard<std::mutex> guard(errorLock);
    errorCode = code;
    errorMessage = message;
    errorType = errorNames[code];
}

char16_t* newText(const std::u16string& text) {
    char16_t* s = static_cast<char16_t*>(malloc((text.size() + 1) * sizeof(char16_t)));
    memcpy(s, text.c_str(), (text.size() + 1) * sizeof(char16_t));
    return s;
}

char16_t* newText(const std::string& utf8) { return newText(peru::fromUtf8(utf8)); }

std::string serverUrl(const std::string& path) {
    const char* server = getenv("PORTAL_SERVER");
    if (!server || !*server) return std::string();
    std::string base = server;
    if (base.back() != '/') base += '/';
    return base + path;
}

peru::HttpResponse send(const std::string& method, const std::string& url, const Form* form) {
    peru::HttpResponse response;
    if (url.empty()) {
        setError(REQUEST_FAILED, "no server configured (PORTAL_SERVER)");
        return response;
    }
    std::map<std::string, std::string> headers;
    std::string body;
    if (form) {
        std::string path = peru::uriToPath(form->fileUri);
        std::ifstream in(path, std::ios::binary);
        if (!in) {
            setError(REQUEST_FAILED, "cannot read " + form->fileUri);
            return response;
        }
        std::ostringstream content;
        content << in.rdbuf();
        std::string boundary = "portal" + std::to_string(std::random_device()());
        for (const auto& field : form->fields)
            body += "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.first + "\"\r\n\r\n" +
                    field.second + "\r\n";
        body += "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" +
                path.substr(path.rfind('/') + 1) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" +
                content.str() + "\r\n--" + boundary + "--\r\n";
        headers["Content-Type"] = "multipart/form-data; boundary=" + boundary;
    }
    response = peru::httpRequest(method, url, headers, body);
    if (response.status == 0) setError(REQUEST_FAILED, response.error);
    return response;
}

}  // namespace portal

// PortalManager

PERU_EXPORT int32_t PORTAL_Init() { return 1; }

PERU_EXPORT int32_t PORTAL_GetPortalCount() { return portalCount; }

PERU_EXPORT void PORTAL_SetProductNumber(const char16_t* number) { productNumber = peru::u16(number); }

PERU_EXPORT void* PORTAL_CreatePortal(int32_t index) { return create(index); }

PERU_EXPORT void* PORTAL_CreatePortalByName(const char16_t* name) {
    std::string wanted = lower(peru::utf8(name));
    for (int i = 0; i < portalCount; i++)
        if (wanted == names[i]) return create(i);
    setError(CREATING_PORTAL, "no portal named \"" + wanted + "\"");
    return nullptr;
}

// The portal whose service URL starts the URI, or whose name the URI holds.
PERU_EXPORT void* PORTAL_CreatePortalByURI(const char16_t* uri) {
    std::string wanted = lower(peru::utf8(uri));
    for (int i = 0; i < portalCount; i++) {
        std::string base = lower(Portal(Kind(i)).uri());
        if ((!base.empty() && wanted.compare(0, base.size(), base) == 0) || wanted.find(names[i]) != std::string::npos)
            return create(i);
    }
    setError(CREATING_PORTAL, "no portal for \"" + wanted + "\"");
    return nullptr;
}

PERU_EXPORT int32_t PORTAL_SetLanguagePath(const char16_t* uri) {
    languagePath = peru::u16(uri);
    return 1;
}

PERU_EXPORT int32_t PORTAL_SetLanguage(const char16_t* id) {
    language = peru::u16(id);
    return 1;
}

PERU_EXPORT int32_t PORTAL_GetLastErrorCode() {
    std::lock_guard<std::mutex> guard(errorLock);
    return errorCode;
}

PERU_EXPORT char16_t* PORTAL_GetLastErrorMessage() {
    std::lock_guard<std::mutex> guard(errorLock);
    return newText(errorMessage);
}

PERU_EXPORT char16_t* PORTAL_GetLastErrorType() {
    std::lock_guard<std::mutex> guard(errorLock);
    return newText(errorType);
}

PERU_EXPORT int32_t PORTAL_FreeDB_isFreeDBPortal(void* h) { return isKind(h, Kind::FreeDB); }
PERU_EXPORT int32_t PORTAL_Discogs_isDiscogsPortal(void* h) { return isKind(h, Kind::Discogs); }
PERU_EXPORT int32_t PORTAL_Facebook_isFacebookPortal(void* h) { return isKind(h, Kind::Facebook); }
PERU_EXPORT int32_t PORTAL_Picasa_isPicasaPortal(void* h) { return isKind(h, Kind::Picasa); }
PERU_EXPORT int32_t PORTAL_AshFormPost_isAshFormPostPortal(void* h) { return isKind(h, Kind::AshFormPost); }
PERU_EXPORT int32_t PORTAL_Youtube_isYoutubePostPortal(void* h) { return isKind(h, Kind::Youtube); }
PERU_EXPORT int32_t PORTAL_Dailymotion_isDailymotionPortal(void* h) { return isKind(h, Kind::Dailymotion); }

// Utils

PERU_EXPORT void PORTAL_ReleaseString(void* s) { free(s); }

// Portal

PERU_EXPORT char16_t* PORTAL_PortalGetName(void* h) {
    Portal* p = anyPortal(h);
    return p ? newText(p->name()) : nullptr;
}

PERU_EXPORT char16_t* PORTAL_PortalGetURI(void* h) {
    Portal* p = anyPortal(h);
    return p ? newText(p->uri()) : nullptr;
}

// The portals keep no cache of their own (the Discogs images have the ImageManager's).
PERU_EXPORT int32_t PORTAL_PortalClearCache(void* h) { return anyPortal(h) ? 1 : 0; }

PERU_EXPORT int32_t PORTAL_PortalSetParam(void* h, int32_t name, const char16_t* value) {
    Portal* p = anyPortal(h);
    if (!p) return 0;
    p->params[name] = peru::u16(value);
    return 1;
}

PERU_EXPORT char16_t* PORTAL_PortalGetParam(void* h, int32_t name, const char16_t* defaultValue) {
    Portal* p = anyPortal(h);
    if (!p) return nullptr;
    auto it = p->params.find(name);
    return newText(it == p->params.end() ? peru::u16(defaultValue) : it->second);
}

// Sign-in stand-in: no window, always signed in.
PERU_EXPORT int32_t PORTAL_PortalLogin(void* h, void* parentWindow) { return anyPortal(h) ? 1 : 0; }

// Borrowed: the portal keeps its file system; Peru.FileSystem takes its own reference.
PERU_EXPORT void* PORTAL_PortalCreateFileSystem(void* h) {
    Portal* p = anyPortal(h);
    if (!p) return nullptr;
    if (!p->fileSystem) p->fileSystem = new peru::Object();
    return p->fileSystem;
}

PERU_EXPORT int32_t PORTAL_PortalSetCallback(void* h, void* callback, void* userData) {
    Portal* p = anyPortal(h);
    if (!p) return 0;
    p->callback = callback;
    p->userData = userData;
    return 1;
}

// CallbackData: the callback is never called, so no callback data exists.

PERU_EXPORT int32_t PORTAL_CallbackDataGetType(void*) { return 0; }
PERU_EXPORT char16_t* PORTAL_CallbackDataGetMessage(void*) { return nullptr; }
PERU_EXPORT int64_t PORTAL_CallbackDataGetTotalBytes(void*) { return 0; }
PERU_EXPORT int64_t PORTAL_CallbackDataGetCurrentBytes(void*) { return 0; }
PERU_EXPORT int64_t PORTAL_CallbackDataGetCurrentSpeed(void*) { return 0; }

// Thumbnail: no call hands one out.

PERU_EXPORT char16_t* PORTAL_ThumbnailGetURI(void*) { return nullptr; }
PERU_EXPORT int32_t PORTAL_ThumbnailGetWidth(void*) { return 0; }
PERU_EXPORT int32_t PORTAL_ThumbnailGetHeight(void*) { return 0; }
PERU_EXPORT char16_t* PORTAL_ThumbnailGetMimeType(void*) { return nullptr; }
