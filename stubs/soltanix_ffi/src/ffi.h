// Stand-in for the missing native engine soltanix_ffi (not the real engine): the shared pieces of
// the C ABI that Mivora.Sdk's NativeMethods.g.cs declares. Every handle is a pointer to an Object;
// results follow SoltanixResult; the last error is kept per thread.
#pragma once
#include <cstddef>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <string>
#include <vector>

#define FFI extern "C" __attribute__((visibility("default")))

enum SoltanixResult : uint32_t {
    Ok = 0,
    ErrNullPointer = 1,
    ErrInvalidInput = 2,
    ErrOutOfBounds = 3,
    ErrEngineError = 4,
    ErrInternalPanic = 5,
    ErrDeserializeFailed = 6,
    ErrSerializeFailed = 7,
};

// Base of every object a handle points to, so that one deleter frees any kind.
struct Object {
    virtual ~Object() = default;
};

// A byte buffer handed back to the caller (soltanix_bytes_*).
struct Bytes : Object {
    std::vector<uint8_t> data;
};

// Records the error for soltanix_last_error_message/json and returns the code.
SoltanixResult fail(SoltanixResult code, const std::string& message);
// Clears the last error (called on entry by the calls that report through it).
void clear_error();

inline std::string str(const uint8_t* p, size_t n) { return n && p ? std::string((const char*)p, n) : std::string(); }

// Writes a string into a caller buffer of cap bytes; returns the full length.
inline size_t copy_out(const std::string& s, uint8_t* buf, size_t cap) {
    if (buf && cap) std::memcpy(buf, s.data(), s.size() < cap ? s.size() : cap);
    return s.size();
}

// The stand-in's own serialization format: a four-byte tag, then little-endian fields.
struct Writer {
    std::vector<uint8_t> out;
    explicit Writer(const char tag[4]) : out(tag, tag + 4) {}
    template <class T> void put(T v) { const uint8_t* p = (const uint8_t*)&v; out.insert(out.end(), p, p + sizeof(T)); }
    void put_str(const std::string& s) { put<uint32_t>((uint32_t)s.size()); out.insert(out.end(), s.begin(), s.end()); }
    Bytes* bytes() { auto* b = new Bytes(); b->data = std::move(out); return b; }
};

struct Reader {
    const uint8_t* p; size_t n; size_t at = 4; bool ok;
    Reader(const uint8_t* data, size_t len, const char tag[4]) : p(data), n(len), ok(data && len >= 4 && std::memcmp(data, tag, 4) == 0) {}
    template <class T> T get() {
        T v{};
        if (!ok || at + sizeof(T) > n) { ok = false; return v; }
        std::memcpy(&v, p + at, sizeof(T)); at += sizeof(T); return v;
    }
    std::string get_str() {
        uint32_t len = get<uint32_t>();
        if (!ok || at + len > n) { ok = false; return std::string(); }
        std::string s((const char*)p + at, len); at += len; return s;
    }
    bool done() const { return ok && at == n; }
};
