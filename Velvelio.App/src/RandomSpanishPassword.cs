/*
 * Yields an endless stream of Spanish words picked from a fixed list, for passwords that are easy
 * to remember. Words shorter than MinChars are dropped first, and so are words with any letter
 * outside a–z when WithoutSpecialChars is set. Each pick is drawn with a cryptographic random
 * number generator, and the same word can come up more than once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Velvelio.App
{
    /// <summary>
    /// An endless sequence of random Spanish words for easy-to-remember passwords, e.g.
    /// string.Join(".", password.Take(3)).
    /// </summary>
    public class RandomSpanishPassword : IEnumerable<string>
    {
        private static readonly string[] Words =
        {
            "mesa", "silla", "ventana", "puerta", "camino", "montaña", "río", "árbol", "flor", "jardín",
            "cielo", "nube", "lluvia", "viento", "sol", "luna", "estrella", "mar", "playa", "arena",
            "piedra", "campo", "bosque", "hoja", "rama", "fruta", "naranja", "limón", "manzana", "pera",
            "uva", "durazno", "tomate", "papa", "arroz", "pan", "queso", "leche", "café", "azúcar",
            "sal", "miel", "libro", "lápiz", "papel", "carta", "reloj", "llave", "vaso", "plato",
            "cuchara", "tenedor", "cama", "almohada", "espejo", "lámpara", "techo", "pared", "piso", "escalera",
            "perro", "gato", "caballo", "vaca", "oveja", "pájaro", "paloma", "águila", "pez", "tortuga",
            "conejo", "ratón", "león", "tigre", "zorro", "oso", "abeja", "hormiga", "mariposa", "araña",
            "rojo", "azul", "verde", "amarillo", "blanco", "negro", "marrón", "violeta", "dorado", "plateado",
            "barco", "avión", "tren", "bicicleta", "camión", "puente", "ciudad", "pueblo", "plaza", "calle",
            "música", "guitarra", "piano", "tambor", "canción", "baile", "fiesta", "regalo", "sueño", "sonrisa",
            "niño", "año", "otoño", "invierno", "verano", "primavera", "mañana", "tarde", "noche", "semana",
        };

        /// <summary>
        /// Leaves out words with accents or ñ.
        /// </summary>
        public bool WithoutSpecialChars { get; set; }

        /// <summary>
        /// Shortest word length to use.
        /// </summary>
        public int MinChars { get; set; }

        public IEnumerator<string> GetEnumerator()
        {
            // The filtered list is built when the first MoveNext runs, so property changes made
            // after that only apply to later enumerations.
            var words = Words
                .Where(w => w.Length >= MinChars)
                .Where(w => !WithoutSpecialChars || w.All(c => c >= 'a' && c <= 'z'))
                .ToArray();

            // The loop never ends, so callers must bound it, for example with Take(3).
            while (true)
            {
                // GetInt32(n) returns a uniform index from 0 to n−1. If the filter leaves no
                // words, for example when MinChars is larger than the longest word, n is 0 and
                // GetInt32 throws ArgumentOutOfRangeException.
                yield return words[RandomNumberGenerator.GetInt32(words.Length)];
            }
        }

        /// <summary>
        /// The non-generic enumerator hands back the same endless word stream.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
