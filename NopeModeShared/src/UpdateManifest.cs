/*
 * Update description carrying build date, hash text and size, serialized as data contract members
 * ordered one to three.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace NopeMode.Shared;

[DataContract]
public record UpdateManifest(
  [property: DataMember(Order = 1)] string BuildDate,
  [property: DataMember(Order = 2)] string Sha256Base64,
  [property: DataMember(Order = 3)] long Size
);
