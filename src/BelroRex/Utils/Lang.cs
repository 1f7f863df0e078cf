/*
 * Translates fixed interface strings into one of nine languages chosen from the current culture.
 * idioms and langNames are parallel arrays indexed by language. texts is a flat table read as rows
 * of ten strings: a lookup key, then one translation for each entry of idioms in the same order,
 * with a closing row of empty strings. Text works out the language index and then scans the key
 * column. GetIdxIdiom works out the same index on its own, and ExportTexts walks the whole table
 * to produce a readable listing. Adding a language means extending idioms and langNames together
 * and adding a column to every row of texts.
 */
using System;
using System.Linq;
using System.Globalization;

namespace BelroRex.Utils {
	/// <summary>
	/// All members are static. The arrays must stay aligned, because idioms[k], langNames[k] and
	/// column k + 1 of every texts row all describe the same language. English, at index 1, is the
	/// fallback.
	/// </summary>
	internal static class Lang {

		/// <summary>
		/// Captured once, when the class is first used, so later changes to
		/// CultureInfo.CurrentCulture are not seen. Assigning this internal, writable field
		/// switches the language for every later Text and GetIdxIdiom call.
		/// </summary>
		internal static CultureInfo defaultCulture = CultureInfo.CurrentCulture;

		//-------------------------------------
		// Locales idioms
		internal static string[] idioms = {
			"es",     // 0 Español
			"en",     // 1 English
			"fr",     // 2 Français
			"de",     // 3 Deutsch
			"pt",     // 4 Português
			"it",     // 5 Italiano
			"pl",     // 6 Polski
			"ru",     // 7 Русский
			"zh-Hans" // 8 简体中文
		};

		//-------------------------------------
		// Locales names
		internal static string[] langNames = {

			"Español",
			"English",
			"Français",
			"Deutsch",
			"Português",
			"Italiano",
			"Polski",
			"Русский", // Russian
			"简体中文"  // Chinese Simplified
        };

		//-------------------------------------
		// Texts
		private static string[] texts = {
			"Cargando",                 "Cargando",           "Loading",               "Chargement en cours",                  "Lädt",                 "Carregando",           "Caricamento in corso", "Loading",          "Загрузка",             "载入中",
			"Iniciando",                "Iniciando",          "Starting",              "À partir",                             "Ausgehend",            "Iniciando",            "Avvio",                "Uruchamianie",     "Начиная",              "开始",
			"Error",                    "Error",              "Error",                 "Erreur",                               "Fehler",               "Erro",                 "Errore",               "Błąd",             "Ошибка",               "错误",
			"Salir",                    "Salir",              "Exit",                  "Sortir",                               "Beenden",              "Sair",                 "Esci",                 "Wyjdź",            "Выход",                "退出",
			"Aceptar",                  "Aceptar",            "OK",                    "Accepter",                             "OK",                   "Aceitar",              "Accetta",              "Akceptuj",         "Согласен",             "确定",
			"Cancelar",                 "Cancelar",           "Cancel",                "Annuler",                              "Abbrechen",            "Cancelar",             "Cancella",             "Anuluj",           "Отменить",             "取消",
			"Reintentar",               "Reintentar",         "Try again",             "Réessayez",                            "Wiederholen",          "Tente novamente",      "Prova di nuovo",       "Ponowić próbę",    "Повторить",            "重试",
			"Error de conexión",        "Error de conexión",  "Connection error",      "Erreur de connexion",                  "Verbindungsfehler",    "Erro de conexão",      "Errore di connessione","Błąd połączenia",    "Ошибка подключения",   "连接错误",
			"Comprobando conexión",     "Comprobando conexión","Checking connection",  "Vérification de la connexion",         "Verbindung prüfen",    "Verificando conexão",  "Controllare il collegamento","Sprawdzanie połączenia","Проверка соединения","检查连接",
			"ERROR_CONNECTION",
			"No se pudo establecer la conexión para descargar los contenidos de la aplicación.\r\n\r\nCompruebe que su conexión a internet esté configurada correctamente, y que antivirus, cortafuegos o proxies no estén bloqueando la conexión.\r\n\r\nSi conecta a internet mediante un proxy que necesita autentificación, introduzca los datos de acceso necesarios.",
			"Could not establish a connection to download the application contents.\r\n\r\nCheck that your internet connection is properly setup, and that antivirus, firewalls or proxies are not blocking the connection.\r\n\r\nIf you connect to internet through a proxy that needs authentication, enter the needed login parameters.",
			"Impossible d'établir une connexion pour télécharger le contenu de l'application.\r\n\r\nVérifiez que votre connexion Internet est correctement configuré, et que antivirus, pare-feu ou proxies ne sont pas bloque la connexion.\r\n\r\nSi vous vous connectez à Internet via un proxy qui nécessite une authentification, saisissez les paramètres de connexion nécessaires",
			"Konnte keine Verbindung aufbauen, um die Anwendungsinhalte herunterzuladen.\r\n\r\nPrüfen Sie, ob Ihre Internetverbindung korrekt eingerichtet ist, und das Antivirus, Firewalls oder Proxys werden nicht blockiert die Verbindung.\r\n\r\nWenn Sie eine Verbindung zum Internet über einen Proxy, der Authentifizierung benötigt, geben Sie die erforderlichen Anmeldeparameter.",
			"Não foi possível estabelecer uma conexão para baixar os conteúdos de aplicação.\r\n\r\nVerifique se sua conexão com a internet está configurada corretamente, e que antivírus, firewalls ou proxies não estão bloqueando a conexão.\r\n\r\nSe você se conectar à internet através de um proxy que precisa de autenticação, insira os parâmetros de login necessários.",
			"Impossibile stabilire una connessione per scaricare i contenuti dell'applicazione.\r\n\r\nVerificare che la connessione Internet è configurato correttamente, e che antivirus, firewall o proxy non si blocca la connessione.\r\n\r\nSe ci si connette ad internet attraverso un proxy che richiede l'autenticazione, immettere i parametri di accesso necessari.",
			"Nie udało się nawiązać połączenia, aby pobrać zawartość aplikacji.\r\n\r\nSprawdź, czy połączenie internetowe jest poprawnie skonfigurować, a antywirusowe, firewalle i serwery proxy nie blokuje połączenia.\r\n\r\nJeśli łączysz się z Internetem za pośrednictwem serwera proxy, który wymaga uwierzytelnienia, wprowadź potrzebne parametry logowania.",
			"Не удалось установить соединение, чтобы загрузить содержимое приложений.\r\n\r\nУбедитесь, что ваше интернет-соединение правильно установлен, и что антивирусные, межсетевые экраны или прокси не блокирует соединение.\r\n\r\nПри подключении к Интернету через прокси-сервер, который требует аутентификации, введите необходимые параметры для входа.",
			"无法建立连接，下载应用程序的内容。\r\n\r\n请检查您的互联网连接是正确设置，而防病毒，防火墙或代理服务器不阻止连接。\r\n\r\n如果通过需要身份验证的代理连接到互联网上，输入所需的登录参数。",
			"Configurar proxy",   "Configurar proxy",    "Proxy settings",             "Configuration du proxy",       "Proxy-Konfiguration",   "Configuração de proxy",     "Impostazioni proxy", "Ustawienia proxy",       "Параметры прокси-",    "代理设置",
			"Dirección del proxy (ej: [URL])","Dirección del proxy (ej: [URL])","Proxy address (e.g. [URL])", "Adresse proxy (par exemple [URL])", "Proxy-Adresse (z [URL])", "Endereço de proxy (por exemplo [URL])",  "Indirizzo proxy (ad esempio [URL])",  "Adres serwera proxy (np [URL])", "Адрес прокси (например [URL])",  "代理服务器地址（如[URL]）",
			"Usuario del proxy",  "Usuario del proxy",   "Proxy login", "Utilisateur proxy","Proxy-Anwender",  "User proxy", "Utente proxy", "Użytkownik proxy",  "Прокси пользователь","代理用户",
			"Contraseña del proxy","Contraseña del proxy","Proxy password",           "Mot de passe proxy",           "Proxy-Passwort",        "Senha Proxy",          "Password del proxy", "Hasło proxy",      "Пароль прокси",  "代理服务器的密码",
			"Configuración del proxy", "Configuración del proxy (dejar en blanco si no se usa)", "Proxy configuration (blank if not used)", "Configuration de proxy (vide si non utilisé)", "Proxy-Konfiguration (leer, wenn nicht verwendet)", "Configuração de proxy (em branco se não for usado)", "Configurazione proxy (vuoto se non utilizzato)", "Konfiguracja proxy (puste, jeśli nie jest używany)", "Конфигурация прокси (пустой, если не используется)", "代理配置（空白如果不使用）",
			"Detalles del error",       "Detalles del error",  "Error details",           "Détails de l'erreur",          "Fehlerdetails",        "Detalhes do erro",  "Dettagli errore",         "Szczegóły błędu", "Подробности об ошибках",   "错误详细信息",
			"No se pudo acceder al directorio de datos de la aplicación.", "No se pudo acceder al directorio de datos de la aplicación.", "Could not access the application data directory.", "Impossible d'accéder au répertoire des données de l'application.", "Konnte nicht auf den Anwendungsdatenverzeichnis.", "Não foi possível acessar o diretório de dados de aplicativos.", "Impossibile accedere alla directory dati delle applicazioni.", "Nie może uzyskać dostępu do katalogu danych aplikacji.", "Не удалось получить доступ к каталогу данных приложений.", "无法访问应用程序的数据目录。",
			"Comprobando actualizaciones",
			
											 "Comprobando actualizaciones",
																				  "Checking for updates",
																									         "Vérification des mises à jour",
																															 "Suche nach Updates",
																																 "Verificar se há atualizações",
																																						  "Controllo aggiornamenti",
																																		"Sprawdzanie dostępności aktualizacji",
																																							  "Проверка наличия обновлений",
																																													"检查更新",
			"Descargando actualizaciones", "Descargando actualizaciones", "Downloading updates", "Téléchargement de mises", "Herunterladen von Updates", "O download de atualizações", "Il download degli aggiornamenti", "Pobieranie uaktualnień",  "Загрузка обновлений", "下载更新",
			"UNEXPECTED_ERROR_DURING_APP_EXECUTION", "Se produjo un error inesperado durante la ejecución de la aplicación.", "An unexpected error occurred while running the application.", "Une erreur inattendue est survenue lors de l'exécution de l'application.", "Bei Ausführung des Anwendungs ein unerwarteter Fehler aufgetreten.", "Ocorreu um erro inesperado durante a execução do aplicativo.", "Si è verificato un errore imprevisto durante l'esecuzione dell'applicazione.", "Wystąpił nieoczekiwany błąd podczas uruchamiania aplikacji.", "Произошла непредвиденная ошибка при запуске приложения.", "在运行应用程序时发生意外错误。",
			"Código de error", "Código de error", "Error code", "Code d'erreur", "Fehlercode", "Código de erro", "Codice di errore", "Kod błędu", "Код ошибки", "错误代码",
			"No se pudo descargar el ejecutable del servidor.", "No se pudo descargar el ejecutable del servidor.", "Could not download the executable from the server.", "Impossible de télécharger l'exécutable du serveur.", "Konnte nicht laden Sie die ausführbare Datei von dem Server.", "Não foi possível fazer o download do executável do servidor.", "Impossibile scaricare l'eseguibile dal server.", "Nie udało się pobrać plik wykonywalny z serwera.", "Не удалось загрузить исполняемый файл с сервера.", "无法从服务器上下载的可执行文件。",
			"Iniciando aplicación",                "Iniciando aplicación",                "Starting application",  "Démarrage de l'application",    "Beginnend Anwendung",         "Iniciando o aplicativo",              "Avvio applicazione",        "Uruchamianie aplikacji",         "Начиная приложение",    "启动应用程序",
			"Configurar conexión",      "Configurar conexión",  "Connection settings",    "Configuration de la connexion",     "Verbindungskonfiguration",     "Configuração de conexão",     "Impostazioni di connessione", "Ustawienia połączeńy",   "Параметры подключения", "连接设置",
			"Configuración de contenido local (CNCP)","Configuración de contenido local (CNCP)","Local content configuration (CNCP)","Configuration de contenu local (CNCP)","Local-Content-Konfiguration (CNCP)","Configuração de conteúdo local (CNCP)","Configurazione contenuto locale (CNCP)","Lokalna konfiguracja treść (CNCP)","Конфигурация Местное содержание (CNCP)","本地内容配置（CNCP）",
			"Dirección servidor CNCP (ej: 192.168.1.40:38730)","Dirección servidor CNCP (ej: 192.168.1.40:38730)","CNCP Server address (ex: 192.168.1.40:38730)","Adresse du serveur CNCP (ex: 192.168.1.40:38730)","CNCP Server-Adresse (zB: 192.168.1.40:38730)","CNCP endereço do servidor (ex: 192.168.1.40:38730)","Indirizzo CNCP server (es: 192.168.1.40:38730)","CNCP Adres serwera (ex: 192.168.1.40:38730)","ПАГ адрес сервера (например: 192.168.1.40:38730)","CNCP服务器地址（例如：192.168.1.40:38730）",
			"NotStoragePermissionKey",	"La aplicación no tiene permiso para acceder al almacenamiento externo.", "The application does not have the permission to access external storage.", "L'application n'a pas l'autorisation d'accéder au stockage externe.", "Die Anwendung hat keine Berechtigung zum Zugriff auf externen Speicher.", "O aplicativo não tem permissão para acessar o armazenamento externo.", "L'applicazione non dispone dell'autorizzazione per accedere alla memoria esterna.", "Aplikacja nie ma uprawnień dostępu do pamięci zewnętrznej.", "У приложения нет разрешения на доступ к внешнему хранилищу.", "该应用程序无权访问外部存储。",
			"EnableStoragePermissionKey","Debe habilitar el permiso en la configuración de la aplicación.","You must enable the permission in the application settings.","Vous devez activer l'autorisation dans les paramètres de l'application.","Sie müssen die Berechtigung in den Anwendungseinstellungen aktivieren.","Você deve habilitar a permissão nas configurações do aplicativo.","È necessario abilitare l'autorizzazione nelle impostazioni dell'applicazione.","Musisz włączyć uprawnienia w ustawieniach aplikacji.","Вы должны включить разрешение в настройках приложения.","您必须在应用程序设置中启用权限。",



			"Sí",                       "Sí",                 "Yes",                   "Oui",                                  "Ja",                   "Sim",                  "Sì",                   "Tak",              "Да",                   "是",
			"No",                       "No",                 "No",                    "Non",                                  "Nein",                 "Não",                  "No",                   "Nie",              "Нет",                  "否",
			"DatabaseErrorKey", "No se pudo abrir la base de datos de la aplicación. Se creará de nuevo en el próximo inicio.", "Could not open the application database. It will be created again at the next start.", "Impossible d'ouvrir la base de données de l'application. Elle sera recréée au prochain démarrage.", "Die Anwendungsdatenbank konnte nicht geöffnet werden. Sie wird beim nächsten Start neu erstellt.", "Não foi possível abrir o banco de dados do aplicativo. Ele será criado novamente na próxima inicialização.", "Impossibile aprire il database dell'applicazione. Verrà ricreato al prossimo avvio.", "Nie można otworzyć bazy danych aplikacji. Zostanie utworzona ponownie przy następnym uruchomieniu.", "Не удалось открыть базу данных приложения. Она будет создана заново при следующем запуске.", "无法打开应用程序数据库。下次启动时将重新创建。",
			"ResumeDownloadsKey", "Hay descargas pendientes. ¿Desea reanudarlas?", "There are pending downloads. Do you want to resume them?", "Des téléchargements sont en attente. Voulez-vous les reprendre ?", "Es gibt ausstehende Downloads. Möchten Sie sie fortsetzen?", "Há downloads pendentes. Deseja retomá-los?", "Ci sono download in sospeso. Vuoi riprenderli?", "Są oczekujące pobierania. Czy chcesz je wznowić?", "Есть незавершённые загрузки. Возобновить их?", "有未完成的下载。是否继续？",
			"EndingSessionKey", "Cerrando sesión", "Ending session", "Fermeture de la session", "Sitzung wird beendet", "Encerrando sessão", "Chiusura della sessione", "Kończenie sesji", "Завершение сеанса", "正在结束会话",

			// end mark
			"", "", "", "", "", "", "", "", "", ""
		};


		//-------------------------------------
		// convert text to idiom
		internal static string Text(string text) {

			// GetLength(0) on these one-dimensional arrays is just their length, nine here. A row
			// of texts is len + 1 entries wide because of the key column.
			int len = idioms.GetLength(0);
			// -1 means no language has matched yet; both later checks test for it.
			int i = -1;

			// There is no break, so if several entries matched, the last one would win. Matching
			// on the parent name lets regional cultures reach their language: a culture named
			// es-MX whose parent is es resolves to index 0, and one whose parent is zh-Hans
			// resolves to 8.
			for (int n = 0; n < len; n++) {
				if (idioms[n] == defaultCulture.Name || idioms[n] == defaultCulture.Parent.Name) i = n;
			}
			// This second pass runs only when neither the full name nor the parent name matched,
			// and it compares the ISO two-letter code instead. A culture whose two-letter code is
			// zh but whose parent is not zh-Hans still matches nothing, because the entry is
			// zh-Hans rather than zh.
			if (i == -1) {
				for (int n = 0; n < len; n++) {
					if (idioms[n] == defaultCulture.TwoLetterISOLanguageName) i = n;
				}
			}
			// Every unmatched culture ends up on English, including the invariant culture, whose
			// name is empty.
			if (i == -1) i = 1; // English

			// The row count comes from integer division, so a trailing partial row would be
			// ignored. Worked example with a German culture (i = 3) and the key Salir: that key
			// starts row 3 at index 3 * 10 = 30, and the result is index 30 + 3 + 1 = 34, which
			// holds Beenden.
			int lo = texts.GetLength(0) / (len + 1);
			for (int y = 0; y < lo; y++) {
				// Only the key column is compared, exactly and case-sensitively. The first
				// matching row wins, so a duplicated key would hide later rows. The empty end-mark
				// row is a row too, so an empty key matches it and yields an empty string.
				if (texts[y * (len + 1)] == text) {
					// i + 1 skips the key column. i ranges from 0 to 8, so the offset stays within
					// the row of ten.
					return texts[y * (len + 1) + i + 1];
				}
			}
			// An unknown key comes back unchanged, so a key missing from the table still shows as
			// its own text. A null key matches no row and returns null.
			return text;

		}


		//-------------------------------------
		// get idiom index
		internal static int GetIdxIdiom(bool noDefault = false) {

			// Repeats the same two-pass culture matching as Text, so the two must be kept in step
			// if the matching rule changes.
			int len = idioms.GetLength(0);
			int i = -1;

			for (int n = 0; n < len; n++) {
				if (idioms[n] == defaultCulture.Name || idioms[n] == defaultCulture.Parent.Name) i = n;
			}
			if (i == -1) {
				for (int n = 0; n < len; n++) {
					if (idioms[n] == defaultCulture.TwoLetterISOLanguageName) i = n;
				}
			}
			// With noDefault set, an unsupported culture gives -1 instead of English, so callers
			// can tell a real English match from the fallback. An actual English culture still
			// returns 1.
			if (i == -1 && !noDefault) {
				i = 1; // English 
            }

			// The result indexes idioms and langNames directly. To index texts it needs the + 1
			// column offset used in Text.
			return i;
        }


		//-------------------------------------
		// exportar textos
		internal static string ExportTexts() {

			// Builds a plain listing by repeated string concatenation. It first writes one line
			// per language of the form [en]: English. Then, for every row of texts, it writes one
			// line per language with that row's translation, and a blank line follows each block.
			string locale = "";

			int lang = idioms.GetLength(0);

			// Relies on langNames having at least as many entries as idioms, since the two are
			// read as parallel arrays.
			for (int l = 0; l < lang; l++)
				locale += "[" + idioms[l] + "]: " + langNames[l] + "\r\n";

			// Blank line separating the language header from the first row block.
			locale += "\r\n";


			// Same row arithmetic as Text, so the closing end-mark row is exported too, as a block
			// of lines with empty values.
			int lo = texts.GetLength(0) / (lang + 1);
			// The outer loop walks rows and the inner loop walks languages, so output is grouped
			// by key rather than by language.
			for (int y = 0; y < lo; y++) {

				for (int l = 0; l < lang; l++)
				{
					// Column l + 1 skips the key, so keys never appear in the export. Multi-line
					// translations, such as the connection error text, keep their embedded CR LF
					// pairs, so one value can span several output lines.
					string valor = texts[y * (lang + 1) + l + 1];
					// Any translation starting with [ is written as empty, so a value [abc] would
					// give a line ending right after the colon.
					if (valor.StartsWith("[")) valor = "";
					// Each line takes the language code of its column, for example [fr]: Sortir
					// for the Salir row.
					locale += "[" + idioms[l] + "]: " + valor + "\r\n";
				}

				// Blank line closing each row's block.
				locale += "\r\n";

			}			

			// Every line ends with CR LF, whatever the platform.
			return locale;

		}




	}
}
