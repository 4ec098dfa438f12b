#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;

namespace WelteLio.Grpc {
  /// <summary>
  /// The class holds no state except the one cached descriptor, so there is nothing to construct,
  /// configure or dispose. Other code reads this file's metadata only through the Descriptor
  /// property, using FileDescriptor's own members such as MessageTypes, Services and Dependencies.
  /// </summary>
  public static class MemoryServiceReflection {

    #region Descriptor
    /// <summary>
    /// This field is assigned only inside the static constructor and never reassigned. The CLR runs
    /// a static constructor before any static member is read, so no reader can see this field as
    /// null unless that constructor threw partway through.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// There is no setter, so callers cannot replace the instance. Every caller in the process
    /// shares the same FileDescriptor object, and reference comparisons between descriptors
    /// obtained here hold.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get {
        // The getter returns the field directly, with no lazy check or lock. The first access
        // triggers the static constructor, which the runtime runs at most once and synchronizes
        // across threads, so the field is already filled when this line executes. If that
        // constructor threw, this access and every later one throws TypeInitializationException
        // instead of returning a value.
        return descriptor;
      }
    }
    /// <summary>
    /// This constructor runs once, before the first use of any static member of this class. It
    /// works in two steps: it decodes the embedded bytes, then it builds and cross-links the
    /// descriptor. A failure in either step leaves the class unusable for the rest of the process,
    /// because the runtime does not retry a static constructor.
    /// </summary>
    static MemoryServiceReflection() {
      // String.Concat joins the pieces before any decoding, so only the complete string must be
      // valid base64. The points where the literal is split carry no meaning, and padding matters
      // only at the very end. The decoded bytes are the serialized file descriptor, which is the
      // form FileDescriptor.FromGeneratedCode takes as its first argument.
      // Convert.FromBase64String throws FormatException if the joined text is not valid base64,
      // and that exception would abort the static constructor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChNNZW1vcnlTZXJ2aWNlLnByb3RvEg90YWxhcnlvbmFpLmdycGMaFE1lbW9y",
            "eU1lc3NhZ2VzLnByb3RvMtA+ChFNZW1vcnlTZXJ2aWNlR3JwYxJjCg5DcmVh",
            "dGVUaW1lbGluZRIqLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQ3JlYXRlVGltZWxp",
            "bmVSZXF1ZXN0GiUudGFsYXJ5b25haS5ncnBjLkdycGNUaW1lbGluZVJlc3Bv",
            "bnNlEnMKFkNyZWF0ZVBhcmFsbGVsVGltZWxpbmUSMi50YWxhcnlvbmFpLmdy",
            "cGMuR3JwY0NyZWF0ZVBhcmFsbGVsVGltZWxpbmVSZXF1ZXN0GiUudGFsYXJ5",
            "b25haS5ncnBjLkdycGNUaW1lbGluZVJlc3BvbnNlEmwKD0Rlc3Ryb3lUaW1l",
            "bGluZRIrLnRhbGFyeW9uYWkuZ3JwYy5HcnBjRGVzdHJveVRpbWVsaW5lUmVx",
            "dWVzdBosLnRhbGFyeW9uYWkuZ3JwYy5HcnBjRGVzdHJveVRpbWVsaW5lUmVz",
            "cG9uc2USYwoOUmVuYW1lVGltZWxpbmUSKi50YWxhcnlvbmFpLmdycGMuR3Jw",
            "Y1JlbmFtZVRpbWVsaW5lUmVxdWVzdBolLnRhbGFyeW9uYWkuZ3JwYy5HcnBj",
            "VGltZWxpbmVSZXNwb25zZRJlCg9HZXRUaW1lbGluZUJ5SWQSKy50YWxhcnlv",
            "bmFpLmdycGMuR3JwY0dldFRpbWVsaW5lQnlJZFJlcXVlc3QaJS50YWxhcnlv",
            "bmFpLmdycGMuR3JwY1RpbWVsaW5lUmVzcG9uc2USZQoPR2V0TWFpblRpbWVs",
            "aW5lEisudGFsYXJ5b25haS5ncnBjLkdycGNHZXRNYWluVGltZWxpbmVSZXF1",
            "ZXN0GiUudGFsYXJ5b25haS5ncnBjLkdycGNUaW1lbGluZVJlc3BvbnNlEnAK",
            "FEdldFRpbWVsaW5lc0J5VXNlcklkEjAudGFsYXJ5b25haS5ncnBjLkdycGNH",
            "ZXRUaW1lbGluZXNCeVVzZXJJZFJlcXVlc3QaJi50YWxhcnlvbmFpLmdycGMu",
            "R3JwY1RpbWVsaW5lc1Jlc3BvbnNlEmIKDkdldE1lc3NhZ2VCeUlkEioudGFs",
            "YXJ5b25haS5ncnBjLkdycGNHZXRNZXNzYWdlQnlJZFJlcXVlc3QaJC50YWxh",
            "cnlvbmFpLmdycGMuR3JwY01lc3NhZ2VSZXNwb25zZRJdCgtHZXRNZXNzYWdl",
            "cxInLnRhbGFyeW9uYWkuZ3JwYy5HcnBjR2V0TWVzc2FnZXNSZXF1ZXN0GiUu",
            "dGFsYXJ5b25haS5ncnBjLkdycGNNZXNzYWdlc1Jlc3BvbnNlEnEKFUdldFN1",
            "bW1hcml6ZWRNZXNzYWdlcxIxLnRhbGFyeW9uYWkuZ3JwYy5HcnBjR2V0U3Vt",
            "bWFyaXplZE1lc3NhZ2VzUmVxdWVzdBolLnRhbGFyeW9uYWkuZ3JwYy5HcnBj",
            "TWVzc2FnZXNSZXNwb25zZRJhCg1TdG9yZU1lc3NhZ2VzEikudGFsYXJ5b25h",
            "aS5ncnBjLkdycGNTdG9yZU1lc3NhZ2VzUmVxdWVzdBolLnRhbGFyeW9uYWku",
            "Z3JwYy5HcnBjTWVzc2FnZXNSZXNwb25zZRJlChFTdG9yZVVzZXJCeVVzZXJJ",
            "ZBItLnRhbGFyeW9uYWkuZ3JwYy5HcnBjU3RvcmVVc2VyQnlVc2VySWRSZXF1",
            "ZXN0GiEudGFsYXJ5b25haS5ncnBjLkdycGNVc2VyUmVzcG9uc2USWQoLR2V0",
            "VXNlckJ5SWQSJy50YWxhcnlvbmFpLmdycGMuR3JwY0dldFVzZXJCeUlkUmVx",
            "dWVzdBohLnRhbGFyeW9uYWkuZ3JwYy5HcnBjVXNlclJlc3BvbnNlEmEKD0dl",
            "dFVzZXJCeVVzZXJJZBIrLnRhbGFyeW9uYWkuZ3JwYy5HcnBjR2V0VXNlckJ5",
            "VXNlcklkUmVxdWVzdBohLnRhbGFyeW9uYWkuZ3JwYy5HcnBjVXNlclJlc3Bv",
            "bnNlEmoKEkdldENvbnRleHRCeVVzZXJJZBIuLnRhbGFyeW9uYWkuZ3JwYy5H",
            "cnBjR2V0Q29udGV4dEJ5VXNlcklkUmVxdWVzdBokLnRhbGFyeW9uYWkuZ3Jw",
            "Yy5HcnBjQ29udGV4dFJlc3BvbnNlEmUKD0dldFVzZXJDb250ZXh0cxIrLnRh",
            "bGFyeW9uYWkuZ3JwYy5HcnBjR2V0VXNlckNvbnRleHRzUmVxdWVzdBolLnRh",
            "bGFyeW9uYWkuZ3JwYy5HcnBjQ29udGV4dHNSZXNwb25zZRJkCg9HZXRTbmlw",
            "cGV0QnlLZXkSKy50YWxhcnlvbmFpLmdycGMuR3JwY0dldFNuaXBwZXRCeUtl",
            "eVJlcXVlc3QaJC50YWxhcnlvbmFpLmdycGMuR3JwY1NuaXBwZXRSZXNwb25z",
            "ZRJhCg1TdG9yZVNuaXBwZXRzEikudGFsYXJ5b25haS5ncnBjLkdycGNTdG9y",
            "ZVNuaXBwZXRzUmVxdWVzdBolLnRhbGFyeW9uYWkuZ3JwYy5HcnBjU25pcHBl",
            "dHNSZXNwb25zZRJ9ChhEZWxldGVTbmlwcGV0c0J5VGltZWxpbmUSNC50YWxh",
            "cnlvbmFpLmdycGMuR3JwY0RlbGV0ZVNuaXBwZXRzQnlUaW1lbGluZVJlcXVl",
            "c3QaKy50YWxhcnlvbmFpLmdycGMuR3JwY0RlbGV0ZVNuaXBwZXRzUmVzcG9u",
            "c2USawoRR2V0VG9vbFJlc3VsdEJ5SWQSLS50YWxhcnlvbmFpLmdycGMuR3Jw",
            "Y0dldFRvb2xSZXN1bHRCeUlkUmVxdWVzdBonLnRhbGFyeW9uYWkuZ3JwYy5H",
            "cnBjVG9vbFJlc3VsdFJlc3BvbnNlEnwKGUdldFRvb2xSZXN1bHRzQnlNZXNz",
            "YWdlSWQSNS50YWxhcnlvbmFpLmdycGMuR3JwY0dldFRvb2xSZXN1bHRzQnlN",
            "ZXNzYWdlSWRSZXF1ZXN0GigudGFsYXJ5b25haS5ncnBjLkdycGNUb29sUmVz",
            "dWx0c1Jlc3BvbnNlEmwKEVNlYXJjaFRvb2xSZXN1bHRzEi0udGFsYXJ5b25h",
            "aS5ncnBjLkdycGNTZWFyY2hUb29sUmVzdWx0c1JlcXVlc3QaKC50YWxhcnlv",
            "bmFpLmdycGMuR3JwY1Rvb2xSZXN1bHRzUmVzcG9uc2USagoQU3RvcmVUb29s",
            "UmVzdWx0cxIsLnRhbGFyeW9uYWkuZ3JwYy5HcnBjU3RvcmVUb29sUmVzdWx0",
            "c1JlcXVlc3QaKC50YWxhcnlvbmFpLmdycGMuR3JwY1Rvb2xSZXN1bHRzUmVz",
            "cG9uc2USZgoPQ3JlYXRlQ29udGFpbmVyEisudGFsYXJ5b25haS5ncnBjLkdy",
            "cGNDcmVhdGVDb250YWluZXJSZXF1ZXN0GiYudGFsYXJ5b25haS5ncnBjLkdy",
            "cGNDb250YWluZXJSZXNwb25zZRJgCgxHZXRDb250YWluZXISKC50YWxhcnlv",
            "bmFpLmdycGMuR3JwY0dldENvbnRhaW5lclJlcXVlc3QaJi50YWxhcnlvbmFp",
            "LmdycGMuR3JwY0NvbnRhaW5lclJlc3BvbnNlEm8KEVB1dENvbnRhaW5lckVu",
            "dHJ5Ei0udGFsYXJ5b25haS5ncnBjLkdycGNQdXRDb250YWluZXJFbnRyeVJl",
            "cXVlc3QaKy50YWxhcnlvbmFpLmdycGMuR3JwY0NvbnRhaW5lckVudHJ5UmVz",
            "cG9uc2USdQoUVXBkYXRlQ29udGFpbmVyRW50cnkSMC50YWxhcnlvbmFpLmdy",
            "cGMuR3JwY1VwZGF0ZUNvbnRhaW5lckVudHJ5UmVxdWVzdBorLnRhbGFyeW9u",
            "YWkuZ3JwYy5HcnBjQ29udGFpbmVyRW50cnlSZXNwb25zZRJvChFHZXRDb250",
            "YWluZXJFbnRyeRItLnRhbGFyeW9uYWkuZ3JwYy5HcnBjR2V0Q29udGFpbmVy",
            "RW50cnlSZXF1ZXN0GisudGFsYXJ5b25haS5ncnBjLkdycGNDb250YWluZXJF",
            "bnRyeVJlc3BvbnNlEncKFExpc3RDb250YWluZXJFbnRyaWVzEjAudGFsYXJ5",
            "b25haS5ncnBjLkdycGNMaXN0Q29udGFpbmVyRW50cmllc1JlcXVlc3QaLS50",
            "YWxhcnlvbmFpLmdycGMuR3JwY0NvbnRhaW5lckVudHJpZXNSZXNwb25zZRJ7",
            "ChZTZWFyY2hDb250YWluZXJFbnRyaWVzEjIudGFsYXJ5b25haS5ncnBjLkdy",
            "cGNTZWFyY2hDb250YWluZXJFbnRyaWVzUmVxdWVzdBotLnRhbGFyeW9uYWku",
            "Z3JwYy5HcnBjQ29udGFpbmVyRW50cmllc1Jlc3BvbnNlEoEBChZEZWxldGVD",
            "b250YWluZXJFbnRyaWVzEjIudGFsYXJ5b25haS5ncnBjLkdycGNEZWxldGVD",
            "b250YWluZXJFbnRyaWVzUmVxdWVzdBozLnRhbGFyeW9uYWkuZ3JwYy5HcnBj",
            "RGVsZXRlQ29udGFpbmVyRW50cmllc1Jlc3BvbnNlEnEKElNhdmVBdXRvbWF0",
            "aW9uVGFzaxIuLnRhbGFyeW9uYWkuZ3JwYy5HcnBjU2F2ZUF1dG9tYXRpb25U",
            "YXNrUmVxdWVzdBorLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQXV0b21hdGlvblRh",
            "c2tSZXNwb25zZRJvChFHZXRBdXRvbWF0aW9uVGFzaxItLnRhbGFyeW9uYWku",
            "Z3JwYy5HcnBjQXV0b21hdGlvblRhc2tSZWZSZXF1ZXN0GisudGFsYXJ5b25h",
            "aS5ncnBjLkdycGNBdXRvbWF0aW9uVGFza1Jlc3BvbnNlEnQKE0xpc3RBdXRv",
            "bWF0aW9uVGFza3MSLy50YWxhcnlvbmFpLmdycGMuR3JwY0xpc3RBdXRvbWF0",
            "aW9uVGFza3NSZXF1ZXN0GiwudGFsYXJ5b25haS5ncnBjLkdycGNBdXRvbWF0",
            "aW9uVGFza3NSZXNwb25zZRJ4ChREZWxldGVBdXRvbWF0aW9uVGFzaxItLnRh",
            "bGFyeW9uYWkuZ3JwYy5HcnBjQXV0b21hdGlvblRhc2tSZWZSZXF1ZXN0GjEu",
            "dGFsYXJ5b25haS5ncnBjLkdycGNEZWxldGVBdXRvbWF0aW9uVGFza1Jlc3Bv",
            "bnNlEnoKFkxpc3REdWVBdXRvbWF0aW9uVGFza3MSMi50YWxhcnlvbmFpLmdy",
            "cGMuR3JwY0xpc3REdWVBdXRvbWF0aW9uVGFza3NSZXF1ZXN0GiwudGFsYXJ5",
            "b25haS5ncnBjLkdycGNBdXRvbWF0aW9uVGFza3NSZXNwb25zZRJ3ChhFbnN1",
            "cmVBdXRvbWF0aW9uVGltZWxpbmUSNC50YWxhcnlvbmFpLmdycGMuR3JwY0Vu",
            "c3VyZUF1dG9tYXRpb25UaW1lbGluZVJlcXVlc3QaJS50YWxhcnlvbmFpLmdy",
            "cGMuR3JwY1RpbWVsaW5lUmVzcG9uc2USdwoVQWR2YW5jZUF1dG9tYXRpb25U",
            "YXNrEjEudGFsYXJ5b25haS5ncnBjLkdycGNBZHZhbmNlQXV0b21hdGlvblRh",
            "c2tSZXF1ZXN0GisudGFsYXJ5b25haS5ncnBjLkdycGNBdXRvbWF0aW9uVGFz",
            "a1Jlc3BvbnNlEnIKE1JlY29yZEF1dG9tYXRpb25SdW4SLy50YWxhcnlvbmFp",
            "LmdycGMuR3JwY1JlY29yZEF1dG9tYXRpb25SdW5SZXF1ZXN0GioudGFsYXJ5",
            "b25haS5ncnBjLkdycGNBdXRvbWF0aW9uUnVuUmVzcG9uc2UScQoSTGlzdEF1",
            "dG9tYXRpb25SdW5zEi4udGFsYXJ5b25haS5ncnBjLkdycGNMaXN0QXV0b21h",
            "dGlvblJ1bnNSZXF1ZXN0GisudGFsYXJ5b25haS5ncnBjLkdycGNBdXRvbWF0",
            "aW9uUnVuc1Jlc3BvbnNlEmAKDUNyZWF0ZUFwaURpZmYSKS50YWxhcnlvbmFp",
            "LmdycGMuR3JwY0NyZWF0ZUFwaURpZmZSZXF1ZXN0GiQudGFsYXJ5b25haS5n",
            "cnBjLkdycGNBcGlEaWZmUmVzcG9uc2USWgoKR2V0QXBpRGlmZhImLnRhbGFy",
            "eW9uYWkuZ3JwYy5HcnBjR2V0QXBpRGlmZlJlcXVlc3QaJC50YWxhcnlvbmFp",
            "LmdycGMuR3JwY0FwaURpZmZSZXNwb25zZRJxChJMaXN0QXBpRGlmZkVudHJp",
            "ZXMSLi50YWxhcnlvbmFpLmdycGMuR3JwY0xpc3RBcGlEaWZmRW50cmllc1Jl",
            "cXVlc3QaKy50YWxhcnlvbmFpLmdycGMuR3JwY0FwaURpZmZFbnRyaWVzUmVz",
            "cG9uc2USaQoPQWRkQXBpRGlmZkVudHJ5EisudGFsYXJ5b25haS5ncnBjLkdy",
            "cGNBZGRBcGlEaWZmRW50cnlSZXF1ZXN0GikudGFsYXJ5b25haS5ncnBjLkdy",
            "cGNBcGlEaWZmRW50cnlSZXNwb25zZRJ0ChJSZW1vdmVBcGlEaWZmRW50cnkS",
            "Li50YWxhcnlvbmFpLmdycGMuR3JwY1JlbW92ZUFwaURpZmZFbnRyeVJlcXVl",
            "c3QaLi50YWxhcnlvbmFpLmdycGMuR3JwY0FwaURpZmZFbnRyeUZvdW5kUmVz",
            "cG9uc2USegoVUmVvcmRlckFwaURpZmZFbnRyaWVzEjEudGFsYXJ5b25haS5n",
            "cnBjLkdycGNSZW9yZGVyQXBpRGlmZkVudHJpZXNSZXF1ZXN0Gi4udGFsYXJ5",
            "b25haS5ncnBjLkdycGNBcGlEaWZmRW50cnlGb3VuZFJlc3BvbnNlEoABChhV",
            "cGRhdGVBcGlEaWZmRW50cnlSZXN1bHQSNC50YWxhcnlvbmFpLmdycGMuR3Jw",
            "Y1VwZGF0ZUFwaURpZmZFbnRyeVJlc3VsdFJlcXVlc3QaLi50YWxhcnlvbmFp",
            "LmdycGMuR3JwY0FwaURpZmZFbnRyeUZvdW5kUmVzcG9uc2USVAoIR2V0RmFj",
            "dHMSJC50YWxhcnlvbmFpLmdycGMuR3JwY0dldEZhY3RzUmVxdWVzdBoiLnRh",
            "bGFyeW9uYWkuZ3JwYy5HcnBjRmFjdHNSZXNwb25zZRJaCgtVcHNlcnRGYWN0",
            "cxInLnRhbGFyeW9uYWkuZ3JwYy5HcnBjVXBzZXJ0RmFjdHNSZXF1ZXN0GiIu",
            "dGFsYXJ5b25haS5ncnBjLkdycGNGYWN0c1Jlc3BvbnNlEmAKC0RlbGV0ZUZh",
            "Y3RzEicudGFsYXJ5b25haS5ncnBjLkdycGNEZWxldGVGYWN0c1JlcXVlc3Qa",
            "KC50YWxhcnlvbmFpLmdycGMuR3JwY0RlbGV0ZUZhY3RzUmVzcG9uc2USbAoQ",
            "R2V0R2xvYmFsQ29udGV4dBIsLnRhbGFyeW9uYWkuZ3JwYy5HcnBjR2V0R2xv",
            "YmFsQ29udGV4dFJlcXVlc3QaKi50YWxhcnlvbmFpLmdycGMuR3JwY0dsb2Jh",
            "bENvbnRleHRSZXNwb25zZRJyChNVcHNlcnRHbG9iYWxDb250ZXh0Ei8udGFs",
            "YXJ5b25haS5ncnBjLkdycGNVcHNlcnRHbG9iYWxDb250ZXh0UmVxdWVzdBoq",
            "LnRhbGFyeW9uYWkuZ3JwYy5HcnBjR2xvYmFsQ29udGV4dFJlc3BvbnNlEnUK",
            "FENyZWF0ZUNvZGVSZXBvc2l0b3J5EjAudGFsYXJ5b25haS5ncnBjLkdycGND",
            "cmVhdGVDb2RlUmVwb3NpdG9yeVJlcXVlc3QaKy50YWxhcnlvbmFpLmdycGMu",
            "R3JwY0NvZGVSZXBvc2l0b3J5UmVzcG9uc2USbwoRR2V0Q29kZVJlcG9zaXRv",
            "cnkSLS50YWxhcnlvbmFpLmdycGMuR3JwY0dldENvZGVSZXBvc2l0b3J5UmVx",
            "dWVzdBorLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQ29kZVJlcG9zaXRvcnlSZXNw",
            "b25zZRJ3ChRMaXN0Q29kZVJlcG9zaXRvcmllcxIwLnRhbGFyeW9uYWkuZ3Jw",
            "Yy5HcnBjTGlzdENvZGVSZXBvc2l0b3JpZXNSZXF1ZXN0Gi0udGFsYXJ5b25h",
            "aS5ncnBjLkdycGNDb2RlUmVwb3NpdG9yaWVzUmVzcG9uc2USdQoUVXBkYXRl",
            "Q29kZVJlcG9zaXRvcnkSMC50YWxhcnlvbmFpLmdycGMuR3JwY1VwZGF0ZUNv",
            "ZGVSZXBvc2l0b3J5UmVxdWVzdBorLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQ29k",
            "ZVJlcG9zaXRvcnlSZXNwb25zZRJ7ChREZWxldGVDb2RlUmVwb3NpdG9yeRIw",
            "LnRhbGFyeW9uYWkuZ3JwYy5HcnBjRGVsZXRlQ29kZVJlcG9zaXRvcnlSZXF1",
            "ZXN0GjEudGFsYXJ5b25haS5ncnBjLkdycGNEZWxldGVDb2RlUmVwb3NpdG9y",
            "eVJlc3BvbnNlEpUBCiRTZXRDb2RlUmVwb3NpdG9yeUNyZWRlbnRpYWxlZFNl",
            "cnZpY2USQC50YWxhcnlvbmFpLmdycGMuR3JwY1NldENvZGVSZXBvc2l0b3J5",
            "Q3JlZGVudGlhbGVkU2VydmljZVJlcXVlc3QaKy50YWxhcnlvbmFpLmdycGMu",
            "R3JwY0NvZGVSZXBvc2l0b3J5UmVzcG9uc2UScgoTQ3JlYXRlQ29kZVdvcmtz",
            "cGFjZRIvLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQ3JlYXRlQ29kZVdvcmtzcGFj",
            "ZVJlcXVlc3QaKi50YWxhcnlvbmFpLmdycGMuR3JwY0NvZGVXb3Jrc3BhY2VS",
            "ZXNwb25zZRJsChBHZXRDb2RlV29ya3NwYWNlEiwudGFsYXJ5b25haS5ncnBj",
            "LkdycGNHZXRDb2RlV29ya3NwYWNlUmVxdWVzdBoqLnRhbGFyeW9uYWkuZ3Jw",
            "Yy5HcnBjQ29kZVdvcmtzcGFjZVJlc3BvbnNlEnEKEkxpc3RDb2RlV29ya3Nw",
            "YWNlcxIuLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTGlzdENvZGVXb3Jrc3BhY2Vz",
            "UmVxdWVzdBorLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQ29kZVdvcmtzcGFjZXNS",
            "ZXNwb25zZRJyChNVcGRhdGVDb2RlV29ya3NwYWNlEi8udGFsYXJ5b25haS5n",
            "cnBjLkdycGNVcGRhdGVDb2RlV29ya3NwYWNlUmVxdWVzdBoqLnRhbGFyeW9u",
            "YWkuZ3JwYy5HcnBjQ29kZVdvcmtzcGFjZVJlc3BvbnNlEoIBChpSZXF1ZXN0",
            "RGVsZXRlQ29kZVdvcmtzcGFjZRI2LnRhbGFyeW9uYWkuZ3JwYy5HcnBjUmVx",
            "dWVzdERlbGV0ZUNvZGVXb3Jrc3BhY2VSZXF1ZXN0GiwudGFsYXJ5b25haS5n",
            "cnBjLkdycGNDb2RlV29ya3NwYWNlT2tSZXNwb25zZRKLAQofTGlzdFBlbmRp",
            "bmdEZWxldGVDb2RlV29ya3NwYWNlcxI7LnRhbGFyeW9uYWkuZ3JwYy5HcnBj",
            "TGlzdFBlbmRpbmdEZWxldGVDb2RlV29ya3NwYWNlc1JlcXVlc3QaKy50YWxh",
            "cnlvbmFpLmdycGMuR3JwY0NvZGVXb3Jrc3BhY2VzUmVzcG9uc2UShAEKG0Nv",
            "bmZpcm1Db2RlV29ya3NwYWNlRGVsZXRlZBI3LnRhbGFyeW9uYWkuZ3JwYy5H",
            "cnBjQ29uZmlybUNvZGVXb3Jrc3BhY2VEZWxldGVkUmVxdWVzdBosLnRhbGFy",
            "eW9uYWkuZ3JwYy5HcnBjQ29kZVdvcmtzcGFjZU9rUmVzcG9uc2USfAoXQ2xh",
            "aW1Db2RlV29ya3NwYWNlTGVhc2USMy50YWxhcnlvbmFpLmdycGMuR3JwY0Ns",
            "YWltQ29kZVdvcmtzcGFjZUxlYXNlUmVxdWVzdBosLnRhbGFyeW9uYWkuZ3Jw",
            "Yy5HcnBjQ29kZVdvcmtzcGFjZU9rUmVzcG9uc2USfAoXUmVuZXdDb2RlV29y",
            "a3NwYWNlTGVhc2USMy50YWxhcnlvbmFpLmdycGMuR3JwY1JlbmV3Q29kZVdv",
            "cmtzcGFjZUxlYXNlUmVxdWVzdBosLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQ29k",
            "ZVdvcmtzcGFjZU9rUmVzcG9uc2USgAEKGVJlbGVhc2VDb2RlV29ya3NwYWNl",
            "TGVhc2USNS50YWxhcnlvbmFpLmdycGMuR3JwY1JlbGVhc2VDb2RlV29ya3Nw",
            "YWNlTGVhc2VSZXF1ZXN0GiwudGFsYXJ5b25haS5ncnBjLkdycGNDb2RlV29y",
            "a3NwYWNlT2tSZXNwb25zZRKQAQohU2V0Q29kZVdvcmtzcGFjZUluc3RhbGxl",
            "ZFBhY2thZ2VzEj0udGFsYXJ5b25haS5ncnBjLkdycGNTZXRDb2RlV29ya3Nw",
            "YWNlSW5zdGFsbGVkUGFja2FnZXNSZXF1ZXN0GiwudGFsYXJ5b25haS5ncnBj",
            "LkdycGNDb2RlV29ya3NwYWNlT2tSZXNwb25zZRKAAQoZVXBkYXRlQ29kZVdv",
            "cmtzcGFjZVN0YXR1cxI1LnRhbGFyeW9uYWkuZ3JwYy5HcnBjVXBkYXRlQ29k",
            "ZVdvcmtzcGFjZVN0YXR1c1JlcXVlc3QaLC50YWxhcnlvbmFpLmdycGMuR3Jw",
            "Y0NvZGVXb3Jrc3BhY2VPa1Jlc3BvbnNlQhKqAg9UYWxhcnlvbkFJLkdycGNi",
            "BnByb3RvMw=="));
      // FromGeneratedCode parses the bytes and resolves type names against the dependency array,
      // which here has a single entry for MemoryMessagesReflection. Evaluating that entry runs the
      // dependency's static constructor first if it has not yet run, so the dependency is fully
      // built before linking starts. Any message type this file references from outside itself
      // must be found there. GeneratedClrTypeInfo with three nulls maps no enums, no extensions
      // and no message classes to CLR types, so this descriptor carries metadata only and defines
      // no C# message types of its own.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::WelteLio.Grpc.MemoryMessagesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, null));
    }
    #endregion
  }
}
#endregion Designer generated code
