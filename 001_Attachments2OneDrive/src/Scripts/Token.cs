/*
 * Turns an encrypted string into a Token in two stages. DecryptToken first returns null for blank
 * input. Otherwise it passes the text to DecryptText, which does the Base64 decoding, RSA
 * decryption with a key read from embedded XML, and UTF-16 decoding. DecryptToken then parses the
 * resulting plaintext as JSON. The steps match IxviVex.Models.Token.DecryptToken, but the key work
 * is split out into its own method.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace IxviVex.UI
{
    /// <summary>
    /// Json.NET fills these properties from the decrypted JSON. Any key that is absent leaves its
    /// property null.
    /// </summary>
    public class Token
    {
        public string serialNumber { get; set; }
        public string emailAddress { get; set; }
        public DateTime? expiryDate { get; set; }

        public static Token DecryptToken(string cypherText)
        {
            // Null, empty or whitespace-only input yields null rather than an exception. Callers
            // must therefore check for null, while other malformed text still throws further down.
            if (string.IsNullOrWhiteSpace(cypherText))
                return null;

            // The ciphertext is decrypted to UTF-16 text first and only then parsed. A decryption
            // failure therefore throws before any JSON parsing happens.
            return JsonConvert.DeserializeObject<Token>(DecryptText(cypherText));
        }

        /// <summary>
        /// Returns the decrypted plaintext as a string. It expects non-blank Base64 input holding
        /// one RSA block.
        /// </summary>
        private static string DecryptText(string cypherText)
        {
            // This variable is left unassigned here. The compiler accepts that because the
            // constant-true branch below always assigns it before use.
            RSACryptoServiceProvider RSA;
            if (true)
            {
                /*
                 * Generate a New Key Pair
                 */
                RSA = new RSACryptoServiceProvider(4096);
                RSAParameters _RSAParameters;
                /*
                 * Import the Private Key
                 */
                if (true)
                {
                    // The element names must match RSAParameters fields for deserialization to
                    // fill them. The private members are needed for Decrypt to work.
                    StringReader theReader = new StringReader("<RSAParameters><Exponent>AQAB</Exponent><Modulus>prViEdD/Rh+up+v0SKk4KxAlLfSHk/nijh9oW5G3B2sBJGBlmQ3F/OqQAJCv4/vPfYAt1Cs0kF9A/35uD3fPq8+erJG9o/I77jc/WqGmgmdqZPrL4ttlH8+mkSmDjGGByNGKBFUV7SGEEHTGWHuZw2NVE1KZ/2lbqfpDUQ7HCv5wOxJgVul8QlO3hou1MPZHrfQl9DUGassVNLdZb4aSqt41uSvBRjMdN/svSp5sZ4XUdlc83dSTBqM8DmGy8+MNjffjKQfHG4tY4tPOym+1aloFmhyBk3V3kp+rRQpeSF+OkrVsfj9wj/KITNhEcAsPyJE3HdPeD7hThL3vTxKwp7jbr3XUmztLAKpBiMHMwlDuT9sFNvDLyyNPValG7uQHKjsTlqk7t1mq/yMW5qHGPiYt+UCdTZz1n8LxNlXG6sszl8WmMyKakncCARHQ5CJGwhCy8LmEjM9cXeaZTWS2UkRVh9JkrbCjYopPSvT3pkYp8a5p3J6HbpdOPTblTrQmAavtJl5QWEwa2girQ5IGwtGl7MLLz9OCYABT1gCqjAyDK2d44Z78rlB/+p1+9K73wXCcJixNR+GMsswIwIdasdV6hyckww2rdopsy5L3KVNOincZRcf+Xh3Jh4cejX7dMTBTV8hbvh2FjLUxqw7etbb5IB6Gj52EcQM22T5ik9M=</Modulus><P>xw4vlags9zrX+qw7jvAJQ7Cq+ARm/ZTVvZB5/NiHymrp0TV+QhgQc42snXhE72l8Zh5WSG/Wqe6IUmpGYlBhgyBy75NxPR4mj2Jr2JPo4tGkPEKzee1k16nFLxGAmXI05kMgWPc0vsq+Rf/6cTGeD7gwFsLNLiKr05ETaCOmtdQuNOCuEHJkazF25jM/xuqEgKVeGvHLSmnoIn9DUHJkW7qqDg6Ga7bCuUT05mf/YcNxmrGw0ZSquq3FLMgRfJWBEUzwM+kETkOk6ekWiHGEGZb7Wp6KsfmILwPGLNqA+cDFmhf7bPpC8tpFnzRXaMNkA1UDswTWvbsNdFlIO8g46w==</P><Q>x8clom2Ewo2MnunyPUPdqOHRiuUKhMX/SX5Bbjt77S5EK//fDt5aXhPccaf6C6jUijQi9+irdEAaDpMUVWOrSXn8Gec8scmOdeVxveIRkMgYs01Y1k9rSzl2q2FcLQPRHv0kHicBTJHfDNhsiMjoFQJn+VW617G0yLETb8PW6K9H6mQd3CO9xnQ0ldoeNE1qnm32cbU1eKACZZX9R+rJ0casZFsIs5LXXOlkJ0uY7TDrXl8Ci2h6UGyNPyT7/zp2N+xoI2PLiktwBc+ijk7Vml1+l1YKT4h6uCgoGi3fDweVbO6fBrtdKgCSqcwFCZ3pnOMkza6Q6oFkFG/zDSTTJAL0ElN4JYkya5+CH+NGh0M6AhVoUK6nRNN2jrFCpWs7y5Oz/ZcIWpNOJF1O7Mqftu1DJn6jRd6D1ICvBYEW7/aDa3eyncWpsM4s4xoum0UPIfLVZhYK34/K7Fh1HzIc9xnzp1HwSarlVe+08ZQ0tF5goWiq5T4p8FU3hpTFT7N+fP9ulxw4X8COm4hnGewYD7F9QMN2wMUFHURrHYbMBNmARi1Kfj8K/nPerphxx8ZghzmeXhfG7uFcuGTX7TI19eG5BZI8VIMEcrtNmjbEK8cX3r/VZmiK6Vg7qV2v1nYpusF7MDhX7FPmnZkgNNTv86CZLHcWInAKIBsTc2uBLw8=</Q><DP>mXGeTd7wwlgdLyTvtx4pZBHbeBsFnsFRf66/u9Y1ce+Ol/YrCwzWd6o9wc8L969hq+vOfeE9EAtzwxZsq2sY4wg4R4FTLEzrnWK4resTY3bYK2/sjeAB8lDo7hAcHJmlQrb9FsY6UDeHnT1LJ++df7/rMNfAsmqtzH1IYH9CUL8qAGH3FHTHGdPuzj/7ZN9ZxvG2V/HMYEggoS6YC0mTgkCAWHt2Jsw5jPdAZpoZkjuZMqjf/TuVImyFJ/oHD6dwnAZB8xQGZrVQNDGFJ0R2W4+Gpu5xPXPI0RA8C3zLaglL/FspgtFnMYAOm3kWCn1hWgaZswnkreZcgZLgFibrqQ==</DP><DQ>j4CX6NvWYvK0lSGe82bw031qn/A6/PkE/i2LZp/wrNmcj+ooaxJZRvQvKBvL7XxYRGMZ4ssOZBJEnuglbcIOOIfBskKV+HkMZ33j623IPgJJtK4MiMwee1C3VSpwuXDqwERjF3zUHrbdRudA0ccj6xX+mnTDr7Me7zP86OjuPH22+IXFKPlFPpyo7nsSjiGznZf3ZObpCYtmqWQGIOkWa7YMOm4y+k6ARDPfcfT2g660OQOQDWISBnQnwRgXWSC02mLfhfb8zhpY+JvAZoGaYVos+m1/CdL97pU17QfWf9//nCpNoYGtwKhgQRu3PjA4gX03kBYssB6PhrZEHP3BDk5ZciNMmgUFH8XXd4ZNr77wjduBium7y9i4ikucCZ2BaP2SCGVxzj5q9tmscpmPkUjooG2vqiZugCckkHxKZjO53OlSDbXj6di/xBuUo1sOr+mp8f2PopF4jSAKxGX1dF/s0qUAZb5hkS5ULv/Bt2FAbjwcOEyhavSF4jLKx5TB3rT4Y7Xn1aG1CV47l47lvdmPL3L7zbLcHThNhWL5YfMzRzYDZ5+fYs9RBZqb94WOyFDdQuVbmi6eDp77euFdfp0nSkRQs3fhT6j4WOdauvO0OOq7Q7JfnBfRwRCpFlc82DEDuETmnyDVrznHki6knM7oqIljw/7lfgnqKQw5N9blsCs=</DQ><InverseQ>uo0uEDwvG+BPD331DP54YmiJC/ZGXCupiUAivTE3YSjVhc8RUb2sTUY9unOurolpgUObbgavGjk0Ipdo2wvGPIul4ziG2zsdoQBnR2FJbg6NFAzIbJOv7HHPI0XL48KRkJPZMXMz056zkvFL+OL4sk4BcAZT6d4OdKP9WJx6q7emMZ4oIHGTOhFJGE+92pByNYb4SNShbWXtfr9+hD3IWLWu8l7Rhj7mgPpO3OzvqvmG77lJPi5db06s2NpMgctxyRXKv+rEtCfIWzK91kQQXXHVE7EJPiwNU34FUAYxqLdLleuknh0zcKyTBsvh/5X6hSUKtox32s/XaP4dDAXfFyF1FYfkzEBP2gRaOBqrpshs6u0v4wvfpopFMM04Rg+jepcUvkl4yOKooJ0p0fqsYA50SSt/E9LcvHg9P541g1Tkn+nPG7NcIKchOeakSur/LUeWFp98fkTu7QPnN9tU+X/+2o7rqPf/TH+x8RUpQ00U36/cQCe5uRjIVEmzrHEavb0Vz5k34AKLd1PJQ5jEYF+UZik9UoGBszBF/zHRsgsCG8w9ezv6q+n8q33BQieqVdAG8Tha6CqoQ7YyOSzRKsGexsp4dobn0Ni/o/3b0GPg5BrUHOy0ii+LXuu4nS84ebKHogcZfFVAduE3T0sM6j6fdy5tBvip3+dSBpPwCdng0iArfiA=</InverseQ><D>YoX4U/yi7xDogFrG//eiC379KAoGd3H5zhXhAXGOfySceAuejLiJEve756pVnHYa/AUK0W/Dd6vojMlrkwyp0ny799VRrOotRzQBJTjjU8j98myO3rKl6eC1qHMBMIyuzmr/U7pm6ezV5/NiqEVVoAvT5pukUaFtO4eyz2n6PsZ4GWTh8apudYS6vvG62eWdYuNIwcu9RQY7TJVZ3AvPfXlstQwKN4zDB9X/hbyO3Ay8PPdFIVIiaOMPxMO+MYEzr8ciNbC/3i08w9xI0CTrwBHIgN4bSLiGvXQUanRHV4n8mLishU9w923cT4SBsiGLSSH+YvBGgyCOClV7VW38R5vOB6xwfToNpKzf4qthCVzCCjqsrQwB/2L3f5d6nB9br1sJBCI5WMgByLK/xvith0HAZzTg/2/Fn+CZU38vN5kmk6D02nbTvrQIAsXPIf/uGZEJlKYKLVRK8c7hfqFjclRCK9oqpBpoROKV7NtLIrANQy9R+DlWGL0BpCEfzDxX6qDhzAEn/1GCAprBWrIYIDfcCpc7QY7C3LohLuQkIAnHlZKUSSyZNgABJuGJ5g7Byd1F74nqZ+O1LW/tah5+mB8ep2TE+LIMUrmf2YVqWJ3WaD8VQQmShLiz2c8vwUtedX1E5XcKMloCC33JaoIU3QKs+5t+7QI5RIKM8WgiKM44V05YFS8=</D></RSAParameters>");

                    // The serializer decodes the Base64 text of each element into the byte array
                    // of the matching RSAParameters field.
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Security.Cryptography.RSAParameters));
                    /*
                    * Call Deserialize Method
                    */
                    _RSAParameters = (RSAParameters)serializer.Deserialize(theReader);
                }
                // Importing must happen before Decrypt below, or decryption runs against the wrong
                // key.
                RSA.ImportParameters(_RSAParameters);
            }

            // Decoding goes from Base64 to a byte array, then RSA decryption with PKCS#1 v1.5
            // padding (false), then UTF-16 little-endian text. The encrypting side must match each
            // of these choices. For a 512-byte modulus the input is 684 Base64 characters and the
            // output is at most 501 bytes.
            var plaintext1 = Encoding.Unicode.GetString(RSA.Decrypt(Convert.FromBase64String(cypherText), false));

            // The raw JSON text is returned unparsed. DecryptToken turns it into a Token.
            return plaintext1;
        }
    }
}
