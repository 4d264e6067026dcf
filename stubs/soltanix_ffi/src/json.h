// Stand-in for the missing native engine soltanix_ffi (not the real engine): a minimal JSON reader
// (objects, arrays, strings, numbers, true/false/null) for the JSON-in entry points.
#pragma once
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <algorithm>
#include <map>
#include <memory>
#include <string>
#include <vector>

namespace geo {

struct Json {
    enum Kind { Null, Bool, Number, String, Array, Object } kind = Null;
    bool b = false;
    double num = 0;
    std::string str;
    std::vector<Json> items;
    std::map<std::string, Json> fields;

    const Json& operator[](size_t i) const { static const Json none; return i < items.size() ? items[i] : none; }
    const Json& operator[](const std::string& k) const {
        static const Json none;
        auto it = fields.find(k);
        return it == fields.end() ? none : it->second;
    }
    size_t size() const { return items.size(); }
    double number() const { return kind == Number ? num : 0; }
    int integer() const { return (int)(kind == Number ? num : 0); }
};

class JsonReader {
    const char* p;
    const char* end;
    void ws() { while (p < end && (*p == ' ' || *p == '\t' || *p == '\n' || *p == '\r')) p++; }
    bool lit(const char* s) {
        size_t n = std::strlen(s);
        if ((size_t)(end - p) < n || std::strncmp(p, s, n)) return false;
        p += n;
        return true;
    }
    bool string(std::string& out) {
        if (p >= end || *p != '"') return false;
        p++;
        while (p < end && *p != '"') {
            char c = *p++;
            if (c != '\\') { out += c; continue; }
            if (p >= end) return false;
            char e = *p++;
            switch (e) {
                case 'n': out += '\n'; break;
                case 't': out += '\t'; break;
                case 'r': out += '\r'; break;
                case 'b': out += '\b'; break;
                case 'f': out += '\f'; break;
                case 'u': {
                    if (end - p < 4) return false;
                    unsigned cp = (unsigned)std::strtoul(std::string(p, 4).c_str(), nullptr, 16);
                    p += 4;
                    if (cp >= 0xD800 && cp < 0xDC00 && end - p >= 6 && p[0] == '\\' && p[1] == 'u') {
                        unsigned lo = (unsigned)std::strtoul(std::string(p + 2, 4).c_str(), nullptr, 16);
                        p += 6;
                        cp = 0x10000 + ((cp - 0xD800) << 10) + (lo - 0xDC00);
                    }
                    if (cp < 0x80) out += (char)cp;
                    else if (cp < 0x800) { out += (char)(0xC0 | (cp >> 6)); out += (char)(0x80 | (cp & 0x3F)); }
                    else if (cp < 0x10000) { out += (char)(0xE0 | (cp >> 12)); out += (char)(0x80 | ((cp >> 6) & 0x3F)); out += (char)(0x80 | (cp & 0x3F)); }
                    else { out += (char)(0xF0 | (cp >> 18)); out += (char)(0x80 | ((cp >> 12) & 0x3F)); out += (char)(0x80 | ((cp >> 6) & 0x3F)); out += (char)(0x80 | (cp & 0x3F)); }
                    break;
                }
                default: out += e;
            }
        }
        if (p >= end) return false;
        p++;
        return true;
    }
    bool value(Json& v, int depth) {
        if (depth > 200) return false;
        ws();
        if (p >= end) return false;
        if (*p == '{') {
            v.kind = Json::Object; p++; ws();
            if (p < end && *p == '}') { p++; return true; }
            for (;;) {
                std::string k;
                ws();
                if (!string(k)) return false;
                ws();
                if (p >= end || *p++ != ':') return false;
                if (!value(v.fields[k], depth + 1)) return false;
                ws();
                if (p < end && *p == ',') { p++; continue; }
                if (p < end && *p == '}') { p++; return true; }
                return false;
            }
        }
        if (*p == '[') {
            v.kind = Json::Array; p++; ws();
            if (p < end && *p == ']') { p++; return true; }
            for (;;) {
                v.items.emplace_back();
                if (!value(v.items.back(), depth + 1)) return false;
                ws();
                if (p < end && *p == ',') { p++; continue; }
                if (p < end && *p == ']') { p++; return true; }
                return false;
            }
        }
        if (*p == '"') { v.kind = Json::String; return string(v.str); }
        if (lit("true")) { v.kind = Json::Bool; v.b = true; return true; }
        if (lit("false")) { v.kind = Json::Bool; return true; }
        if (lit("null")) return true;
        char* stop = nullptr;
        std::string num(p, std::min<size_t>(end - p, 64));
        v.num = std::strtod(num.c_str(), &stop);
        if (stop == num.c_str()) return false;
        v.kind = Json::Number;
        p += stop - num.c_str();
        return true;
    }

public:
    // Parses the whole text; false on malformed JSON.
    static bool parse(const uint8_t* text, size_t len, Json& out) {
        JsonReader r;
        r.p = (const char*)text;
        r.end = r.p + (text ? len : 0);
        if (!r.value(out, 0)) return false;
        r.ws();
        return r.p == r.end;
    }
};

inline std::string json_string(const std::string& s) {
    std::string o = "\"";
    for (char c : s) {
        if (c == '"' || c == '\\') { o += '\\'; o += c; }
        else if (c == '\n') o += "\\n";
        else if ((unsigned char)c < 0x20) { char b[8]; snprintf(b, sizeof b, "\\u%04x", c); o += b; }
        else o += c;
    }
    return o + "\"";
}

}  // namespace geo
