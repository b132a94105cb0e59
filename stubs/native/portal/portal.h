// Stand-in for the maker's portal.dll: what its parts share (portal objects, last error, returned strings,
// requests to the web-service stand-in and reading its JSON answers).
#pragma once

#include "peru.h"

namespace portal {

// In PORTAL_CreatePortal's index order.
enum class Kind { FreeDB, Discogs, Facebook, Picasa, AshFormPost, Youtube, Dailymotion };

// Error codes of Types.ERROR_TYPE.
enum Error { NO_ERROR = 0, INTERNAL, CREATING_PORTAL, LOGIN_FAILED, OAUTH_DEVELOPERKEY_MISSING,
             OAUTH_CALLBACK_URL_MISSING, OAUTH_REQUEST_FAILED, OAUTH_AUTHORIZE_FAILED, REQUEST_FAILED };

// Types.Param.ParamLoginHostURI
const int PARAM_LOGIN_HOST_URI = 2;

class Portal : public peru::Object {
public:
    explicit Portal(Kind kind) : kind(kind) {}
    ~Portal() override;
    std::string name() const;
    std::string uri() const;  // the service's base URL; "" when its server variable is unset
    std::string param(int name) const;
    const Kind kind;
    std::map<int, std::u16string> params;
    void* callback = nullptr;  // stored, never called (DESIGN.md §1)
    void* userData = nullptr;
    peru::Object* fileSystem = nullptr;
};

// Search results, query answers, album lists and post pages: objects owning a list of objects.
class Items : public peru::Object {
public:
    ~Items() override {
        for (peru::Object* item : items) item->release();
    }
    std::vector<peru::Object*> items;
};

template <class T> int32_t itemCount(void* handle) {
    T* list = peru::as<T>(handle);
    return list ? int32_t(list->items.size()) : 0;
}

// +1 item, nullptr for a bad index.
template <class T> void* itemAt(void* handle, int32_t i) {
    T* list = peru::as<T>(handle);
    return list ? peru::itemAt(list->items, i) : nullptr;
}

// The portal behind a handle if it is of that kind.
Portal* portalOf(void* handle, Kind kind);

void setError(Error code, const std::string& message);

// [RS] strings: malloc'ed UTF-16 copies freed by PORTAL_ReleaseString.
char16_t* newText(const std::u16string& text);
char16_t* newText(const std::string& utf8);

// <PORTAL_SERVER>/<path>, or "" when PORTAL_SERVER is unset.
std::string serverUrl(const std::string& path);

// A multipart/form-data body: text fields and the file read from fileUri.
struct Form {
    std::vector<std::pair<std::string, std::string>> fields;
    std::string fileUri;
};

// Sends the request (the form as multipart body when given); status 0 and the last error set when the file
// cannot be read or no answer came.
peru::HttpResponse send(const std::string& method, const std::string& url, const Form* form = nullptr);

class Json {
public:
    enum class Type { Null, Bool, Number, String, Array, Object };
    Type type = Type::Null;
    double number = 0;
    std::string text;
    std::vector<Json> items;
    std::vector<std::pair<std::string, Json>> fields;
    const Json& operator[](const std::string& key) const;  // a Null value when absent
    std::string str() const;                               // text, or a number as integer text
    int64_t integer() const;
};

// Sends the request and reads the JSON answer of a 2xx status; false with REQUEST_FAILED set otherwise.
bool requestJson(const std::string& method, const std::string& url, Json& answer, const Form* form = nullptr);

}  // namespace portal
