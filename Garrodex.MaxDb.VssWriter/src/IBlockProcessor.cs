/*
 * Contract for processing byte blocks between arrays, with one overload drawing on a
 * RandomNumberGenerator.
 */
using System.Security.Cryptography;

internal interface IBlockProcessor
{
    int Process();
    int Count();
    int Process(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random);
}
