/*
 * Response to entering edit mode: a result plus an expiration time, serialized in declared member
 * order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace NopeMode.Shared.Services;

[DataContract]
public record EditModeEnterResponse
(
  [property: DataMember(Order = 0)] EditModeEnterResult Result,
  [property: DataMember(Order = 1)] DateTime Expiration
);
