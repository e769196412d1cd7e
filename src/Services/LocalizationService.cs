/*
 * Translates the text of WPF screens between Korean and Spanish. Admin screens are written in
 * Korean and go through KoToEs only when the admin setting is exactly ES. User screens are written
 * in Spanish and go through EsToKo when the user setting is exactly KO. Otherwise UserText turns
 * whole Korean strings back into Spanish. Apply walks an element's visual tree and overwrites
 * unbound text properties in place with the chosen translator's output. TranslateDecorated first
 * tries a whole-string lookup, then falls back to replacing phrases longest first. The language is
 * read from settings again for every string translated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RestaurantPOS.Services
{
    public static class LocalizationService
    {
        /// <summary>
        /// These codes are compared with the stored setting using string ==, which is ordinal and
        /// case-sensitive, so a stored "es" or "ko" matches neither constant.
        /// </summary>
        public const string Spanish = "ES";
        public const string Korean = "KO";

        /// <summary>
        /// Expression-bodied, so each access calls DatabaseService.GetSetting again and nothing is
        /// cached. During Apply the setting is therefore read once per string translated, and a
        /// saved change is seen on the next call. The user key is passed Spanish as its second
        /// argument and the admin key is passed Korean.
        /// </summary>
        public static string UserLanguage => DatabaseService.GetSetting("UserUiLanguage", Spanish);
        public static string AdminLanguage => DatabaseService.GetSetting("AdminUiLanguage", Korean);

        /// <summary>
        /// Any setting value other than exactly ES returns the Korean text untouched. For example,
        /// "저장" becomes "Guardar", and "  닫기 " becomes "  Cerrar " with its padding kept.
        /// </summary>
        public static string AdminText(string text) => AdminLanguage == Spanish ? TranslateDecorated(text, KoToEs) : text;
        /// <summary>
        /// User screens are authored in Spanish, so a KO setting translates forward. Any other
        /// value runs the reverse lookup below, which lets text left in Korean by an earlier pass
        /// return to Spanish.
        /// </summary>
        public static string UserText(string text)
        {
            // TranslateDecorated returns null unchanged. The reverse branch below calls Trim on
            // the text, so there the text must not be null.
            if (UserLanguage == Korean) return TranslateDecorated(text, EsToKo);
            // Only a whole trimmed string equal to a Korean value is reversed, using an ordinal
            // comparison, so partly translated text such as "테이블 5" stays Korean. Where several
            // keys share a value, as "DEBITO" and "DÉBITO" both give "직불카드", the first match the
            // dictionary enumeration yields is used.
            foreach (var kv in EsToKo) if (string.Equals(text.Trim(), kv.Value, StringComparison.Ordinal)) return text.Replace(text.Trim(), kv.Key);
            return text;
        }

        /// <summary>
        /// Returns the input with its leading and trailing whitespace kept and the trimmed core
        /// translated. The core is translated whole when possible, otherwise piece by piece. If
        /// nothing matches, the result equals the input.
        /// </summary>
        private static string TranslateDecorated(string text, Dictionary<string,string> map)
        {
            // Null, empty and whitespace-only strings come back as they were, before any trimming
            // or lookup.
            if (string.IsNullOrWhiteSpace(text)) return text;
            string core = text.Trim();
            // The lookup uses the map's own comparer: ordinal for KoToEs, case-insensitive for
            // EsToKo, so "Pagar" finds "PAGAR" and gives "결제". The core occurs in the text exactly
            // once, so Replace swaps it while leaving the surrounding whitespace intact.
            if (map.TryGetValue(core, out var direct)) return text.Replace(core, direct);
            // Keys are tried longest first so a phrase is replaced before its shorter parts can
            // break it. For "총매출 합계", "총매출" becomes "Ventas totales" first and "합계" then becomes
            // "Total"; if "매출" went first, "총Ventas" would be left. OrderByDescending is stable,
            // so keys of equal length keep dictionary order. Multi-character keys match
            // case-insensitively whatever the map's comparer is. Single syllables go through the
            // regex, so "휴일" keeps its "일", while "월 Ventas" becomes "Mes Ventas".
            foreach (var kv in map.OrderByDescending(x => x.Key.Length))
            {
                // A one-syllable key (day, month ...) is a word only where no other syllable touches it
                if (kv.Key.Length == 1)
                    core = Regex.Replace(core, $@"(?<!\p{{IsHangulSyllables}}){Regex.Escape(kv.Key)}(?!\p{{IsHangulSyllables}})", kv.Value);
                else if (core.Contains(kv.Key, StringComparison.OrdinalIgnoreCase))
                    core = core.Replace(kv.Key, kv.Value, StringComparison.OrdinalIgnoreCase);
            }
            // Writes the rewritten core back between the original padding, so a label with
            // trailing spaces or line breaks keeps its layout.
            return text.Replace(text.Trim(), core);
        }

        /// <summary>
        /// Both entry points share one tree walk and differ only in the translator passed to it, so
        /// admin windows get Korean-to-Spanish and user windows get Spanish-to-Korean or the
        /// reverse lookup.
        /// </summary>
        public static void ApplyAdmin(DependencyObject root) => Apply(root, AdminText);
        public static void ApplyUser(DependencyObject root) => Apply(root, UserText);
        /// <summary>
        /// Depth-first walk that assigns each translated string as a local value, replacing the
        /// text the element had. The text before translation is not kept, so running the walk again
        /// feeds already translated text back through the translator.
        /// </summary>
        private static void Apply(DependencyObject root, Func<string,string> tr)
        {
            // Bound Text is skipped because assigning tb.Text would replace the binding with a
            // fixed string. Whitespace-only text is skipped before the translator is called.
            if (root is TextBlock tb && !System.Windows.Data.BindingOperations.IsDataBound(tb, TextBlock.TextProperty) && !string.IsNullOrWhiteSpace(tb.Text)) tb.Text = tr(tb.Text);
            // Only string Content is translated. Element content, such as a panel of TextBlocks,
            // is left here and reached through the recursion. CheckBox and RadioButton derive from
            // ToggleButton, not Button, so each needs its own check.
            if (root is Button btn && !System.Windows.Data.BindingOperations.IsDataBound(btn, ContentControl.ContentProperty)) { if (btn.Content is string s) btn.Content = tr(s); }
            if (root is CheckBox cb && !System.Windows.Data.BindingOperations.IsDataBound(cb, ContentControl.ContentProperty)) { if (cb.Content is string s) cb.Content = tr(s); }
            if (root is RadioButton rb && !System.Windows.Data.BindingOperations.IsDataBound(rb, ContentControl.ContentProperty)) { if (rb.Content is string s) rb.Content = tr(s); }
            // GroupBox, TabItem, ComboBoxItem and Label are rewritten without the binding check
            // used above, and only when the header or content is a plain string.
            if (root is GroupBox gb) { if (gb.Header is string s) gb.Header = tr(s); }
            if (root is TabItem ti) { if (ti.Header is string s) ti.Header = tr(s); }
            if (root is ComboBoxItem cbi) { if (cbi.Content is string s) cbi.Content = tr(s); }
            if (root is Label lb) { if (lb.Content is string s) lb.Content = tr(s); }
            // DataGrid columns are not visual children, so their headers are reached through the
            // Columns collection; a non-string header is left alone.
            if (root is DataGrid dg) foreach (var c in dg.Columns) if (c.Header is string h) c.Header = tr(h);
            // Children come from VisualTreeHelper, so the walk reaches only elements currently
            // present in the visual tree.
            int n = VisualTreeHelper.GetChildrenCount(root);
            for (int i=0;i<n;i++) Apply(VisualTreeHelper.GetChild(root,i), tr);
        }

        /// <summary>
        /// Korean admin labels to Spanish. The ordinal comparer makes whole-string lookup exact, so
        /// spacing variants such as "전체삭제" and "전체 삭제" need separate entries. Because the
        /// initializer uses indexer assignment, a repeated key would keep its last value instead of
        /// throwing. The one-syllable keys "년", "월", "주", "일", "연" and "팁" are the only ones that
        /// take the regex branch.
        /// </summary>
        private static readonly Dictionary<string,string> KoToEs = new(StringComparer.Ordinal) {
            ["기능관리"]="Funciones",["매출/지출관리"]="Ventas / Gastos",["판매관리"]="Gestión de ventas",["직원관리"]="Gestión de empleados",
            ["운영관리"]="Operación",["일반"]="General",["테이블관리"]="Mesas",["메뉴관리"]="Gestión de menú",["영수증"]="Recibo",
            ["프린터"]="Impresora",["일반관리"]="Administración general",["저장"]="Guardar",["닫기"]="Cerrar",
            ["현금 결제 시 돈통 자동 열림"]="Abrir cajón automáticamente al pagar en efectivo",["터치 POS 메뉴 표시 설정"]="Configuración del menú táctil POS",
            ["분류 열 수"]="Columnas de categorías",["분류 행 수"]="Filas de categorías",["메뉴 열 수"]="Columnas de menú",["메뉴 행 수"]="Filas de menú",
            ["고객 화면 / 듀얼모니터"]="Pantalla cliente / Monitor dual",["화면 모드"]="Modo de pantalla",["일반모드"]="Modo normal",["듀얼모드"]="Modo dual",
            ["고객 모니터"]="Monitor del cliente",["대기화면 표시"]="Pantalla de espera",["가게 이름(텍스트)"]="Nombre del negocio (texto)",
            ["가게 로고(이미지)"]="Logo del negocio (imagen)",["가게 이름"]="Nombre del negocio",["로고 이미지"]="Imagen del logo",["이미지 선택"]="Seleccionar imagen",
            ["고객 화면 테스트 (5초)"]="Probar pantalla cliente (5 s)",["관리자 로그인 정보"]="Acceso de administrador",["관리자 ID"]="ID administrador",["관리자 비밀번호"]="Contraseña administrador",
            ["언어 설정"]="Configuración de idioma",["사용자 화면 언어"]="Idioma de pantalla de usuario",["관리자 화면 언어"]="Idioma de pantalla de administrador",

            ["스페인어"]="Español",["한국어"]="Coreano",["판매 목록"]="Lista de ventas",["판매일자"]="Fecha de venta",["오늘"]="Hoy",["조회"]="Consultar",
            ["선택일 판매 합계"]="Total de ventas del día seleccionado",["시간"]="Hora",["테이블"]="Mesa",["판매금액"]="Importe de venta",["상태"]="Estado",
            ["인쇄"]="Imprimir",["삭제"]="Eliminar",["삭제됨"]="Eliminado",["정상"]="Normal",["계산 내역"]="Detalle del cálculo",["지출"]="Gastos",
            ["영업이익"]="Utilidad operativa",["데이터베이스"]="Base de datos",["DB 백업"]="Copia de DB",["DB 업로드/복원"]="Cargar / restaurar DB",
            ["DB 지금 백업"]="Respaldar DB ahora",["로그 새로고침"]="Actualizar registros",["분류"]="Categoría",["메뉴"]="Menú",["가격"]="Precio",
            ["이름"]="Nombre",["금액"]="Importe",["구분"]="Tipo",["내역"]="Detalle",["상품"]="Producto",["수량"]="Cantidad",["매출"]="Ventas",
            ["총매출"]="Ventas totales",["총 지출"]="Gastos totales",["총 프로피나"]="Propinas totales",["합계"]="Total",
            ["합계 글자 크기"]="Tamaño del total",["현금 입출금"]="Entradas / salidas de efectivo",["날짜"]="Fecha",["기간"]="Período",["일자"]="Fecha",
            ["건수"]="Cantidad",["결제 건수"]="N.º de pagos",["결제종류"]="Forma de pago",["결제 종류별 매출"]="Ventas por forma de pago",
            ["상품별 판매량"]="Ventas por producto",["팁"]="Propina",["프로피나"]="Propina",["직원"]="Empleado",["직원 이름"]="Nombre del empleado",["직원 정보"]="Información del empleado",
            ["직원 리스트"]="Lista de empleados",["직원리스트"]="Lista de empleados",["재직 직원"]="Empleados activos",["퇴사직원"]="Ex empleados",
            ["퇴사 직원 기록"]="Registro de bajas",["직원 추가"]="Agregar empleado",["정보수정"]="Editar información",["입사일"]="Fecha de ingreso",
            ["근무 시작일"]="Fecha de inicio",["근무시간"]="Horario",["근무/휴무일"]="Días de trabajo / descanso",["주급"]="Pago semanal",
            ["주급 지급 요일"]="Día de pago semanal",["휴가"]="Vacaciones",["직원별 휴가"]="Vacaciones por empleado",["총 휴가"]="Vacaciones totales",
            ["법정 발생 휴가"]="Vacaciones legales generadas",["이미 사용한 휴가"]="Vacaciones usadas",["사용 예정 휴가"]="Vacaciones programadas",
            ["휴가 사용/예정일"]="Vacaciones usadas / programadas",["휴가 사용일"]="Días de vacaciones usados",["퇴사"]="Baja",
            ["퇴사처리"]="Procesar baja",["퇴사일"]="Fecha de baja",["퇴사 예정일"]="Fecha prevista de baja",["퇴사 형태"]="Tipo de baja",
            ["자진퇴사 (Renuncia voluntaria)"]="Renuncia voluntaria",["Finiquito 예정액"]="Finiquito estimado",["총 예정 지급액"]="Total estimado",
            ["기본 발생 주급"]="Pago semanal base",["예정 지급 주급/미지급 급여"]="Pago pendiente / salario no pagado",["일당 (주급 ÷ 7)"]="Pago diario (semanal ÷ 7)",
            ["오늘까지 주급 계산"]="Calcular pago hasta hoy",["Aguinaldo 자동반영"]="Incluir aguinaldo",["Finiquito 자동반영"]="Incluir finiquito",
            ["직원 주급 자동반영"]="Incluir pago semanal de empleados",["등록 지출 자동반영"]="Incluir gastos registrados",["기타 지출"]="Otros gastos",
            ["일반 지출"]="Gasto general",["지출 추가"]="Agregar gasto",["지출항목 관리"]="Administrar conceptos de gasto",["기간 / 일별 매출"]="Período / ventas diarias",
            ["기준일"]="Fecha base",["올해"]="Este año",["이번달"]="Este mes",["년"]="Año",["월"]="Mes",["주"]="Semana",["일"]="Día",
            ["테이블 크기"]="Tamaño de mesa",["테이블 추가"]="Agregar mesa",["고유 테이블 번호"]="Número único de mesa",
            ["표시 이름"]="Nombre visible",["위치/이름"]="Ubicación / nombre",["너비"]="Ancho",["높이"]="Alto",["형태"]="Forma",
            ["사각형"]="Rectángulo",["원형"]="Círculo",["한 칸 이동"]="Mover una celda",["확대"]="Ampliar",["축소"]="Reducir",
            ["탭 추가"]="Agregar pestaña",["탭 삭제"]="Eliminar pestaña",["탭이름"]="Renombrar pestaña",["선택 테이블"]="Mesa seleccionada",
            ["메뉴 분류"]="Categoría de menú",["분류명"]="Nombre de categoría",["분류 추가"]="Agregar categoría",["분류 삭제"]="Eliminar categoría",
            ["메뉴 추가"]="Agregar producto",["메뉴이름"]="Nombre del producto",["연동 프린터 (복수 선택)"]="Impresoras asociadas (múltiple)",
            ["기본 프린터"]="Impresora predeterminada",["Windows 프린터"]="Impresora de Windows",["Windows 목록 새로고침"]="Actualizar lista de Windows",
            ["테스트인쇄"]="Impresión de prueba",["테스트"]="Probar",["미출력 프린터 기록"]="Registro de impresión fallida",["선택 항목 재출력"]="Reimprimir seleccionados",
            ["영수증 편집"]="Edición de recibo",["매출관리"]="Gestión de ventas",["지출관리"]="Gestión de gastos",["출결관리"]="Asistencia",
            ["표시 항목 / 글자 크기"]="Campos visibles / tamaño de texto",["테이블 배치"]="Distribución de mesas",["모바일 접속정보 / PIN"]="Acceso móvil / PIN",
            ["30일 샘플"]="Muestra de 30 días",["퇴사직원을 선택하세요"]="Seleccione un ex empleado",["직원을 선택하세요"]="Seleccione un empleado",
            ["노란색 입력칸은 직접 수정할 수 있습니다."]="Los campos amarillos se pueden editar directamente.",["사용"]="Usar",
            ["전화번호 글자 크기"]="Tamaño de teléfono",["주소 글자 크기"]="Tamaño de dirección",["사업자번호 글자 크기"]="Tamaño de RFC",
            ["상호명 글자 크기"]="Tamaño del nombre comercial",["메뉴 글자 크기"]="Tamaño del texto del menú",["발행정보 글자 크기"]="Tamaño de información de emisión",
            ["하단 문구 글자 크기"]="Tamaño del texto inferior",["직접 입력 가능"]="Entrada manual disponible",["선택"]="Seleccionar",
            ["순서"]="Orden",["문서 만들기"]="Crear documento",["전체삭제"]="Eliminar todo",["상세보기"]="Ver detalle",["감사 로그"]="Registro de auditoría",
            ["선택 삭제"]="Eliminar selección",["엑셀 샘플"]="Plantilla Excel",["엑셀 불러오기"]="Importar Excel",["엑셀 내보내기"]="Exportar Excel",
            ["매출 인쇄"]="Imprimir ventas",["추가"]="Agregar",["실제 영수증 미리보기"]="Vista previa del recibo",["IVA 표시"]="Mostrar IVA",
            ["메뉴 개별 가격 표시"]="Mostrar precio unitario",["사용 방법"]="Cómo usar",["수정"]="Editar",["관리"]="Administrar",["단위"]="Unidad",
            ["Aguinaldo 비례분"]="Aguinaldo proporcional",["Finiquito 소계"]="Subtotal de finiquito",["영업 마감"]="Cerrar jornada",
            ["영업 개시"]="Abrir jornada",["결근"]="Ausencia",["실제 현금 보유액"]="Efectivo real",["예상 현금 보유액"]="Efectivo esperado",
            ["예정 지급 급여"]="Salario previsto",["조퇴"]="Salida anticipada",["차액 (실제 - 예상)"]="Diferencia (real - esperado)",
            ["최초 시재금"]="Fondo inicial",["출근"]="Asistencia",["취소"]="Cancelar",["확인"]="Confirmar",["Finiquito 상세 계산"]="Cálculo detallado de finiquito",
            ["마감 요약"]="Resumen de cierre",["비밀번호"]="Contraseña",["Excel 내보내기"]="Exportar Excel",
            ["감사 문구 등 하단 문구를 직접 입력하세요"]="Escriba directamente el mensaje de agradecimiento o texto inferior",
            ["사업자번호/RFC를 직접 입력하세요"]="Ingrese directamente el RFC",["상호명을 직접 입력하세요"]="Ingrese directamente el nombre comercial",
            ["전화번호를 직접 입력하세요"]="Ingrese directamente el teléfono",["주소를 직접 입력하세요"]="Ingrese directamente la dirección",
            ["왼쪽 노란색 칸을 클릭해 실제 출력할 정보를 직접 입력하세요. 메뉴행은 항상 한 줄로 인쇄되며 이름이 길면 앞부분만 사용합니다."]="Haga clic en los campos amarillos de la izquierda e ingrese la información que se imprimirá. Cada producto se imprime en una sola línea; los nombres largos se recortan.",
            ["Factura 발행 안내 이메일, 웹주소, 전화번호 등을 입력하세요"]="Ingrese correo, sitio web, teléfono u otros datos para facturación",
            ["테이블 생성 시 부여되는 DB 고유번호입니다. 이름/위치를 변경해도 바뀌지 않습니다."]="Número único asignado por la base de datos al crear la mesa. No cambia al modificar nombre o ubicación.",
            ["격자 칸을 먼저 선택한 뒤 테이블을 추가하세요."]="Seleccione primero una celda de la cuadrícula y después agregue la mesa.",
            ["최근 30일 테스트 매출 데이터를 생성합니다."]="Genera datos de ventas de prueba de los últimos 30 días.",
            ["모든 매출 및 지출 데이터를 삭제합니다. 관리자 비밀번호 확인이 필요합니다."]="Elimina todos los datos de ventas y gastos. Requiere confirmar la contraseña del administrador.",
            ["현재 선택한 기간의 매출 요약, 일별 매출, 결제수단별 매출, 상품별 판매를 Excel 파일로 저장합니다."]="Guarda en Excel el resumen, ventas diarias, ventas por forma de pago y por producto del período seleccionado.",
            ["백업 DB(.db)를 업로드/복원하면 DB에 저장된 전체 POS 데이터와 설정을 불러옵니다."]="Al cargar/restaurar una DB (.db), se recuperan todos los datos y configuraciones del POS guardados en la base de datos.",
            ["고객 화면은 선택한 서브 모니터의 해상도에 맞춰 창·로고·주문목록·합계·결제정보가 자동으로 축소/확대됩니다. 고객 화면에서는 조작할 수 없습니다."]="La pantalla del cliente se adapta automáticamente al monitor secundario seleccionado y es de solo lectura.",
            ["언어 변경은 저장 후 관리자 화면을 다시 열면 적용됩니다. 사용자 화면은 관리자 창을 닫은 뒤 적용됩니다."]="El idioma del administrador se aplica al guardar y volver a abrir Administración. El idioma del usuario se aplica al cerrar Administración.",
            ["예: 분류 3열 × 3행 = 한 화면 9개, 메뉴 3열 × 4행 = 한 화면 12개. 초과 항목은 POS의 ◀ ▶ 버튼으로 이동합니다."]="Ej.: categorías 3×3 = 9 por pantalla; menú 3×4 = 12 por pantalla. Use ◀ ▶ para ver los demás.",
            ["마감 보고서 인쇄"]="Imprimir reporte de cierre",["영업 관리"]="Gestión de jornada",["영업 상태"]="Estado de jornada",
            ["관리자 로그인"]="Inicio de sesión administrador",["휴가 날짜 선택"]="Seleccionar fechas de vacaciones",
            ["다른 직원의 예정 휴가"]="Vacaciones programadas de otros empleados",["현재 선택 / 저장한 날짜"]="Fecha seleccionada / guardada",
            ["등록 지출 항목"]="Concepto de gasto registrado",["지출 내용"]="Detalle del gasto",
            ["직원 기본 근무정보와 주급 지급 기준을 입력합니다."]="Ingrese el horario base del empleado y los criterios de pago semanal.",
            ["요일별 근무 / 휴무"]="Días laborales / descanso",["근무 시작시간"]="Hora de inicio",["근무 종료시간"]="Hora de fin",
            ["월요일 근무"]="Trabaja lunes",["화요일 근무"]="Trabaja martes",["수요일 근무"]="Trabaja miércoles",
            ["목요일 근무"]="Trabaja jueves",["금요일 근무"]="Trabaja viernes",["토요일 근무"]="Trabaja sábado",["일요일 근무"]="Trabaja domingo",
            ["PDF 파일로 저장"]="Guardar como PDF",["미사용/비례 휴가 지급액"]="Pago de vacaciones no usadas/proporcionales",
            ["돈통에 준비한 잔돈 금액입니다. 필요하지 않으면 0으로 시작할 수 있습니다."]="Efectivo inicial preparado en caja. Si no es necesario, puede iniciar con 0.",
            ["영업 개시 기록은 DB에 저장되며 마감 시 예상 현금 계산의 기준이 됩니다."]="La apertura se guarda en la DB y sirve de base para calcular el efectivo esperado al cierre.",
            ["영업 개시 시간"]="Hora de apertura",["신용카드 매출"]="Ventas con crédito",["직불카드 매출"]="Ventas con débito",
            ["현금 매출"]="Ventas en efectivo",["카드 프로피나"]="Propina de tarjeta",["현금 프로피나"]="Propina en efectivo",
            ["주기"]="Frecuencia",["항목 추가"]="Agregar concepto",["항목만 등록합니다. 실제 금액과 지출내용은 지출 추가 시 입력합니다."]="Aquí solo se registra el concepto. El importe y detalle reales se ingresan al agregar el gasto.",
            ["날짜를 선택하세요"]="Seleccione una fecha",["날짜를 선택한 뒤 상단 [저장]을 누르면 저장됩니다. 창은 닫히지 않습니다."]="Seleccione una fecha y pulse [Guardar]. La ventana permanecerá abierta.",
            ["주황색 날짜는 다른 직원이 이미 예정한 휴가입니다."]="Las fechas naranjas son vacaciones ya programadas por otros empleados.",
            ["조퇴 시간"]="Hora de salida anticipada",["층 또는 구역 이름"]="Nombre del piso o zona",["적용"]="Aplicar",
            ["고객 화면"]="Pantalla del cliente",["고객화면 테스트"]="Prueba de pantalla del cliente",["DB 전체 내보내기"]="Exportación completa de DB",
            ["DB 내보내기 오류"]="Error al exportar DB",["DB 불러오기"]="Importar DB",["DB 전체 불러오기"]="Importación completa de DB",
            ["DB 불러오기 오류"]="Error al importar DB",["테이블 구역 추가"]="Agregar zona de mesas",["샘플 데이터"]="Datos de muestra",
            ["메뉴 분류 삭제"]="Eliminar categoría de menú",["메뉴 엑셀 샘플 저장"]="Guardar ejemplo Excel de menú",["메뉴 엑셀 내보내기"]="Exportar menú a Excel",
            ["메뉴 엑셀 불러오기"]="Importar menú desde Excel",["메뉴 데이터 보호"]="Protección de datos del menú",["메뉴관리 저장 오류"]="Error al guardar menú",
            ["프린터 관리"]="Gestión de impresoras",["지출 항목"]="Concepto de gasto",["휴가 저장"]="Guardar vacaciones",["휴가 수정 완료"]="Vacaciones modificadas",
            ["휴가 저장 완료"]="Vacaciones guardadas",["휴가 저장 오류"]="Error al guardar vacaciones",["퇴사 문서"]="Documento de baja",
            ["관리자 확인"]="Verificación de administrador",["마감 상태"]="Jornada cerrada",["영업 중"]="Jornada abierta",
            ["영업 마감 확인"]="Confirmar cierre",["탭 이동"]="Mover pestaña",["+ 테이블"]="+ Mesa",["+테이블"]="+ Mesa",
            ["선택메뉴 삭제"]="Eliminar menú seleccionado",["테스트 인쇄"]="Impresión de prueba",["전체 삭제"]="Eliminar todo",
            ["총프로피나"]="Propinas totales",["결제건수"]="N.º de pagos",["연"]="Año",["guinaldo 자동반영"]="Incluir aguinaldo",
            ["왼쪽에서 판매 내역을 선택하세요"]="Seleccione una venta de la lista de la izquierda.",["DB 업로드./복원"]="Cargar / restaurar DB",
            ["모바일 접속정보/OIN"]="Acceso móvil / PIN",["퇴사 직원"]="Ex empleados",["일당(주급 /7)"]="Pago diario (semanal ÷ 7)",["Finiquito 상세"]="Detalle de finiquito"
        };

        /// <summary>
        /// Spanish user labels to Korean, with a case-insensitive comparer, so "Total" and "TOTAL"
        /// share one entry. Two keys differing only in case would collapse into one, with the later
        /// value kept. The values also drive UserText's reverse lookup. The key "IMPRIMIR\\nPEDIDO"
        /// holds a backslash and the letter n, not a line break, and its value does the same.
        /// </summary>
        private static readonly Dictionary<string,string> EsToKo = new(StringComparer.OrdinalIgnoreCase) {
            ["ORDENAR"]="주문",["PAGAR"]="결제",["MOVER MESA"]="테이블 이동",["CANCELAR"]="취소",["CONFIRMAR"]="확인",["VOLVER"]="뒤로",["EFECTIVO"]="현금",
            ["CRÉDITO"]="신용카드",["DEBITO"]="직불카드",["DÉBITO"]="직불카드",["TARJETA"]="카드",["TOTAL"]="합계",["CLIENTE"]="고객",["CLIENTES"]="고객",
            ["MESA"]="테이블",["LIBRE"]="비어있음",["OCUPADA"]="사용중",["PAGO INDIVIDUAL"]="개별 결제",["PAGO CONJUNTO"]="통합 결제",
            ["INDIVIDUAL"]="개별",["CONJUNTO"]="통합",["ARTÍCULO"]="상품",["CANT."]="수량",["IMPORTE"]="금액",["PROPINA"]="팁",["RECIBIDO"]="받은 금액",
            ["CAMBIO"]="거스름돈",["FORMA DE PAGO"]="결제 방법",["SELECCIONE FORMA DE PAGO"]="결제 방법을 선택하세요",["Gracias por su compra"]="감사합니다",
            ["IMPRIMIR PEDIDO"]="주문서 인쇄",["BORRAR"]="삭제",["APLICAR"]="적용",["PRECIO"]="가격",["CANTIDAD"]="수량",["PRODUCTO"]="상품",
            ["MENÚ"]="메뉴",["MENU"]="메뉴",["COMMENTO"]="메모",["COMENTARIO"]="메모",["ELIMINAR CLIENTE"]="고객 삭제",["CANCELAR TODO"]="전체 취소",
            ["DESCUENTO"]="할인",["TOTAL ACTUAL"]="현재 합계",["TOTAL MESA"]="테이블 합계",["MESAS"]="테이블",["PEDIDO"]="주문",["ADMIN"]="관리자",
            ["CAJA 1"]="계산대 1",["EFECTIVO RECIBIDO"]="받은 현금",["ENTRADA"]="입력",["PAGO CON TARJETA"]="카드 결제",["PAGO EN EFECTIVO"]="현금 결제",
            ["RESUMEN DEL PEDIDO"]="주문 내역",["TOTAL A PAGAR"]="결제 금액",["TOTAL CON PROPINA"]="팁 포함 합계",["CONFIRMAR PAGO"]="결제 확인",
            ["TARJETA DE CRÉDITO"]="신용카드",["TARJETA DE DÉBITO"]="직불카드",["NUEVO PEDIDO"]="새 주문",["MESA SELECCIONADA"]="선택 테이블",
            ["TIPO DE PAGO"]="결제 방식",["NÚMERO DE CLIENTES"]="고객 수",["Cada cliente paga por separado"]="고객별로 각각 결제합니다",
            ["Una sola cuenta para toda la mesa"]="테이블 전체를 한 번에 결제합니다",["Seleccione clientes y tipo de pago"]="고객 수와 결제 방식을 선택하세요",
            ["Seleccione un producto para agregar un comentario"]="메모를 입력할 상품을 선택하세요",
            ["1ª confirmación: calcular cambio / 2ª confirmación: guardar pago"]="1차 확인: 거스름돈 계산 / 2차 확인: 결제 저장",
            ["CUENTA"]="계산",["NUEVO"]="새로 만들기",["IMPRIMIR\\nPEDIDO"]="주문서\\n인쇄",["DESCUENTA"]="할인"
        };
    }
}
