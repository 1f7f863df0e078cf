/*
 * Returns the translation of the given key from Lang.Text for the current culture.
 */
namespace BelroRex.Utils {
	internal static class Idiomas {

		internal static string Cadena(string text) {

			return Lang.Text(text);

		}


	}
}
