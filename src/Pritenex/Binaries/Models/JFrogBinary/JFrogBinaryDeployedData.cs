namespace Jalridex.Pritenex.Binaries.Models.JFrogBinary;

/// <summary>
/// The deployed payload carries the same fields as the cached one.
/// </summary>
public record JFrogBinaryDeployedData : JFrogBinaryCachedData;
