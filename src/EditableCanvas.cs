using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiniaturaMasterDeluxePlus.WPF
{
    /// <summary>
    /// Um canvas customizado para edição de camadas com interação direta do mouse.
    /// </summary>
    public class EditableCanvas : Canvas
    {
        public List<Layer> Layers { get; } = new List<Layer>();
        private List<Layer> _selectedLayers = new List<Layer>();
        public event EventHandler LayerSelectionChanged;
        public List<Layer> SelectedLayers
        {
            get => _selectedLayers;
            set
            {
                // Apenas notifica se a seleção realmente mudou
                if (_selectedLayers.Count != value.Count || !_selectedLayers.All(value.Contains))
                {
                    _selectedLayers = value ?? new List<Layer>();
                    LayerSelectionChanged?.Invoke(this, EventArgs.Empty);
                    InvalidateVisual();
                }
            }
        }

        private enum EditMode { None, Moving, Resizing, MarqueeSelection }
        private enum HandlePosition { TopLeft, Top, TopRight, Left, Right, BottomLeft, Bottom, BottomRight, None }

        private EditMode _editMode = EditMode.None;
        private Point _dragStartPoint;
        private HandlePosition _activeHandle = HandlePosition.None;
        private Rect _marqueeRect;
        private readonly Dictionary<Layer, Point> _moveStartPositions = new Dictionary<Layer, Point>();

        private Rect _thumbnailFrame; // O retângulo que representa a tela 1280x720
        private DateTime _lastClickTime = DateTime.MinValue;
        private Point _lastClickPosition = default;

        public EditableCanvas()
        {
            this.Focusable = true;
            this.SizeChanged += (s, e) => InvalidateVisual(); // Redesenha se o tamanho do canvas mudar
            
            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.MouseMove += OnMouseMove;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseRightButtonDown += OnMouseRightButtonDown;
        }        

private TextLayer? HitTestTextAtScreen(Point screenPoint)
{
    // Último = topo (ordem de desenho), igual ao resto do código.
    for (int i = Layers.Count - 1; i >= 0; i--)
    {
        if (Layers[i] is not TextLayer tl || !tl.IsSelectable) continue;

        var topLeft = ThumbnailToScreen(new Point(tl.Bounds.Left, tl.Bounds.Top));
        var bottomRight = ThumbnailToScreen(new Point(tl.Bounds.Right, tl.Bounds.Bottom));

        // Infla um pouco pra regiões finas ficarem clicáveis com mais folga.
        var rect = new Rect(topLeft, bottomRight);
        // Four screen pixels of slack on every side, applied after conversion so the tolerance
        // does not change with zoom.
        rect.Inflate(4, 4);
        if (rect.Contains(screenPoint))
            return tl;
    }
    return null;
}

private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
{
    // The frame is recomputed here because hit testing maps layer bounds through it, and it may be
    // stale if no render has happened since a resize.
    CalculateThumbnailFrame();
    var clickPt = e.GetPosition(this);

    // Comparar por LAYER, não por texto: duas legendas diferentes podem ter
    // o mesmo texto (um nome de personagem rápido, etc.).
    var clickedLayer = HitTestTextAtScreen(clickPt);

    var mw = Window.GetWindow(this) as MainWindow;

    if (clickedLayer != null && mw != null)
    {
        mw.AddLog($"click na posição : {clickPt}", Color.FromRgb(255, 0, 0));  // DEBUG

        // 1) Menu pra nível 1, 2 ou 3
        var menu = new ContextMenu();
        foreach (var lvl in new[] { 1, 2, 3 })
        {
            var item = new MenuItem
            {
                Header = $"Adicionar '{clickedLayer.Text}' ao Nível {lvl}",
                Tag    = lvl
            };
            // The level is read back from the item Tag instead of the loop variable, so each item
            // reports its own level.
            item.Click += (s, args) =>
                mw.AddKeywordToDb(clickedLayer.Text, (int)((MenuItem)s).Tag);
            menu.Items.Add(item);
        }

        // Prende o menu ao canvas e libera no Closed.
        ContextMenu = menu;
        menu.PlacementTarget = this;
        menu.Placement       = PlacementMode.MousePoint;
        menu.IsOpen          = true;
        menu.Closed         += (_, __) => ContextMenu = null;

        e.Handled = true;
    }
    else if (mw != null)
    {
        mw.AddLog($"right-click sem hit: pt={clickPt} layers={Layers.Count} thumb={_thumbnailFrame}", Colors.OrangeRed);
    }
}

public void ClearSelection()
{
    SelectedLayers = new List<Layer>();
}

/// <summary>
/// Calcula a posição e o tamanho do retângulo que representa a imagem de 1280x720.
/// </summary>
private void CalculateThumbnailFrame()
{
    const double thumbnailAspectRatio = 1280.0 / 720.0;
    double canvasWidth = ActualWidth;
    double canvasHeight = ActualHeight;
    double frameX, frameY, frameWidth, frameHeight;

    // Define uma margem de 20px
    const double margin = 20.0;

    // When the canvas is wider than 16:9, height is the limiting side: a 1000x400 canvas gives a
    // frame 360 high, 640 wide, centred at x 180, y 20.
    if (canvasWidth / canvasHeight > thumbnailAspectRatio)
    {
        frameHeight = Math.Max(0, canvasHeight - (margin * 2));
        frameWidth = frameHeight * thumbnailAspectRatio;
        frameX = (canvasWidth - frameWidth) / 2;
        frameY = margin;
    }
    else
    {
        // When the canvas is 16:9 or narrower, width limits instead: 800x800 gives 760 wide, 427.5
        // high, x 20 and y vertically centred.
        frameWidth = Math.Max(0, canvasWidth - (margin * 2));
        frameHeight = frameWidth / thumbnailAspectRatio;
        frameX = margin;
        frameY = (canvasHeight - frameHeight) / 2;
    }
    
    _thumbnailFrame = new Rect(frameX, frameY, frameWidth, frameHeight);
}

/// <summary>
/// Redesenha a imagem dentro do retângulo e desenha os outros elementos.
/// </summary>
protected override void OnRender(DrawingContext dc)
{
    base.OnRender(dc);

    // Recalcula o retângulo em cada renderização, caso a janela seja redimensionada
    CalculateThumbnailFrame();

    // Desenha o fundo do canvas
    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));

    // Desenha o retângulo da área editável
    var sketchPen = new Pen(Brushes.DarkGray, 1) { DashStyle = DashStyles.Dash };
    dc.DrawRectangle(Brushes.Transparent, sketchPen, _thumbnailFrame);

    // Salva o estado de desenho e define as transformações
    dc.PushTransform(new TranslateTransform(_thumbnailFrame.X, _thumbnailFrame.Y));
    // From here on, drawing uses 1280x720 logical units; the scale maps them onto the on-screen
    // frame and the clip hides anything outside the frame.
    dc.PushTransform(new ScaleTransform(_thumbnailFrame.Width / 1280.0, _thumbnailFrame.Height / 720.0));
    dc.PushClip(new RectangleGeometry(new Rect(0, 0, 1280, 720)));

    // Desenha todas as camadas dentro da área da imagem
    foreach (var layer in Layers.OrderBy(l => l is ImageLayer ? 0 : 1)) // Desenha imagem/mídia no fundo
    {
        layer.Draw(dc, _selectedLayers.Contains(layer));
    }
    
    // Restaura as transformações para desenhar as alças de seleção na tela
    dc.Pop(); // ClipGeometry
    dc.Pop(); // ScaleTransform
    dc.Pop(); // TranslateTransform

    if (_selectedLayers.Any())
    {
        DrawSelectionHandles(dc);
    }
    
    if (_editMode == EditMode.MarqueeSelection)
    {
        var marqueePen = new Pen(Brushes.White, 1) { DashStyle = DashStyles.Dot };
        dc.DrawRectangle(Brushes.Transparent, marqueePen, _marqueeRect);
    }
}

/// <summary>
/// Converte uma coordenada da tela para a coordenada de 1280x720.
/// </summary>
private Point ScreenToThumbnail(Point screenPoint)
{
    // A zero-sized frame, before the first layout, maps every point to the origin instead of
    // dividing by zero.
    if (_thumbnailFrame.Width == 0 || _thumbnailFrame.Height == 0) 
        return new Point(0, 0);

    // Calcula a posição relativa do ponto dentro do retângulo da miniatura
    double relativeX = (screenPoint.X - _thumbnailFrame.X) / _thumbnailFrame.Width;
    double relativeY = (screenPoint.Y - _thumbnailFrame.Y) / _thumbnailFrame.Height;

    // Retorna o ponto correspondente na escala de 1280x720
    return new Point(relativeX * 1280.0, relativeY * 720.0);
}

/// <summary>
/// Converte uma coordenada da escala 1280x720 para a coordenada da tela.
/// </summary>
private Point ThumbnailToScreen(Point thumbnailPoint)
{
    double scaleX = _thumbnailFrame.Width / 1280.0;
    double scaleY = _thumbnailFrame.Height / 720.0;

    return new Point(
        (thumbnailPoint.X * scaleX) + _thumbnailFrame.X,
        (thumbnailPoint.Y * scaleY) + _thumbnailFrame.Y
    );
}


        private void HandleDoubleClick(MouseButtonEventArgs e)
        {
            var thumbnailPoint = ScreenToThumbnail(e.GetPosition(this));
            var clickedLayer = Layers.LastOrDefault(l => l.IsSelectable && l.Bounds.Contains(thumbnailPoint));

            if (clickedLayer is TextLayer)
            {
                // Em vez de criar uma nova caixa, chama o método na janela principal
                // para selecionar o texto na barra de ferramentas.
                var mainWindow = Window.GetWindow(this) as MainWindow;
                mainWindow?.SelectAllText();
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {            
            this.Focus();
            this.CaptureMouse();
            _dragStartPoint = e.GetPosition(this);

            // --- LÓGICA DE DETECÇÃO DE DUPLO CLIQUE ---
            TimeSpan timeSinceLastClick = DateTime.Now - _lastClickTime;
            
            // Calcula a distância do clique atual para o anterior
            double distance = Point.Subtract(e.GetPosition(this), _lastClickPosition).Length;

            // Duplo-clique válido: X ms entre cliques E clicados na mesma área (pequena tolerância de movimento)
            if (timeSinceLastClick.TotalMilliseconds < 500 && distance < 5)
            {
                HandleDoubleClick(e);
                e.Handled = true;
                return; // Interrompe a execução para não processar o clique único
            }
            
            // Se não for duplo clique, atualiza a informação do último clique
            _lastClickTime = DateTime.Now;
            _lastClickPosition = e.GetPosition(this);
            
            var thumbnailPoint = ScreenToThumbnail(_dragStartPoint);

            Layer? clickedLayer = Layers.LastOrDefault(l => 
                     l.IsSelectable
                     && l.Bounds.Contains(thumbnailPoint)
            );

            // Handles are tested before layers, so a handle lying over another layer still starts
            // a resize of the current selection.
            _activeHandle = GetHandleAt(_dragStartPoint);

            if (_activeHandle != HandlePosition.None)
            {
                _editMode = EditMode.Resizing;
            }
            else if (clickedLayer != null)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    var newSelection = new List<Layer>(_selectedLayers); // Cria uma cópia da lista atual
                    if (newSelection.Contains(clickedLayer))
                        newSelection.Remove(clickedLayer);
                    else
                        newSelection.Add(clickedLayer);
        
                    // Atribui a UMA NOVA lista, forçando a notificação de mudança
                    SelectedLayers = newSelection;
                }
                else
                {
                    // Plain clicking on a layer that is already selected keeps the whole
                    // selection, so a multi-selection can be dragged together.
                    if (!_selectedLayers.Contains(clickedLayer))
                        // Atribui a UMA NOVA lista para selecionar apenas o item clicado
                        SelectedLayers = new List<Layer> { clickedLayer };
                }

                _editMode = EditMode.Moving;
                // Start positions are captured once per drag; movement is always applied as total
                // delta from them, so rounding does not accumulate across mouse moves.
                _moveStartPositions.Clear();
                foreach (var layer in _selectedLayers)
                {
                    _moveStartPositions[layer] = layer.Position;
                }
            }
            else
            {
                ClearSelection();
                _editMode = EditMode.MarqueeSelection;
                _marqueeRect = new Rect(_dragStartPoint, new Size(0, 0));
            }

            InvalidateVisual();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var currentPoint = e.GetPosition(this);

                if (_editMode == EditMode.Moving && _selectedLayers.Any())
                {
                    var thumbnailStartPoint = ScreenToThumbnail(_dragStartPoint);
                    var thumbnailCurrentPoint = ScreenToThumbnail(currentPoint);
                    // The delta is measured in logical units, so a drag moves layers by the same
                    // visual distance at any canvas size.
                    var delta = thumbnailCurrentPoint - thumbnailStartPoint;

                    // Itera por cada camada selecionada e aplica o movimento
                    foreach (var layer in _selectedLayers)
                    {
                        var originalPosition = _moveStartPositions[layer];
                        layer.Position = new Point(originalPosition.X + delta.X, originalPosition.Y + delta.Y);
                    }

                    InvalidateVisual();
                }
                else if (_editMode == EditMode.Resizing)
                {
                    ResizeSelectedLayers(currentPoint);
                    InvalidateVisual();
                }
                else if (_editMode == EditMode.MarqueeSelection)
                {
                    // Rect built from two points normalises itself, so dragging up or left still
                    // yields a positive-sized marquee.
                    _marqueeRect = new Rect(_dragStartPoint, currentPoint);
                    InvalidateVisual();
                }
            }
            else
            {
                var handle = GetHandleAt(e.GetPosition(this));
                this.Cursor = handle switch
                {
                    HandlePosition.TopLeft or HandlePosition.BottomRight => Cursors.SizeNWSE,
                    HandlePosition.TopRight or HandlePosition.BottomLeft => Cursors.SizeNESW,
                    HandlePosition.Top or HandlePosition.Bottom => Cursors.SizeNS,
                    HandlePosition.Left or HandlePosition.Right => Cursors.SizeWE,
                    _ => Cursors.Arrow,
                };
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_editMode == EditMode.MarqueeSelection)
            {
                // Converte o retângulo da tela para a escala da thumbnail antes de verificar interseção
                Rect marqueeInThumbnailSpace = new Rect(
                    ScreenToThumbnail(_marqueeRect.TopLeft),
                    ScreenToThumbnail(_marqueeRect.BottomRight)
                );

                // Usa o retângulo convertido na verificação de interseção
                var selected = Layers.Where(l => l.IsSelectable && marqueeInThumbnailSpace.IntersectsWith(l.Bounds)).ToList();
                
                // Atribui a lista de elementos selecionados
                SelectedLayers = selected;
            }

            // Mode is reset and capture released on every release, whether or not a drag happened.
            _editMode = EditMode.None;
            this.ReleaseMouseCapture();
            InvalidateVisual();
        }

        /// <summary>
        /// Union of all selected bounds in logical units; returns Rect.Empty when nothing is
        /// selected so callers can bail out.
        /// </summary>
        private Rect GetGroupBounds()
        {
            if (!_selectedLayers.Any())
                return Rect.Empty;

            Rect groupBounds = _selectedLayers.First().Bounds;
            double minX = groupBounds.Left, minY = groupBounds.Top, maxX = groupBounds.Right, maxY = groupBounds.Bottom;

            foreach (var layer in _selectedLayers.Skip(1))
            {
                minX = Math.Min(minX, layer.Bounds.Left);
                minY = Math.Min(minY, layer.Bounds.Top);
                maxX = Math.Max(maxX, layer.Bounds.Right);
                maxY = Math.Max(maxY, layer.Bounds.Bottom);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
        
        private void DrawSelectionHandles(DrawingContext dc)
        {
            var groupBounds = GetGroupBounds();
            if (groupBounds.IsEmpty) return;

            var screenBounds = new Rect(ThumbnailToScreen(groupBounds.TopLeft), ThumbnailToScreen(groupBounds.BottomRight));
            
            var outlinePen = new Pen(Brushes.DodgerBlue, 1) { DashStyle = DashStyles.Dash };
            dc.DrawRectangle(Brushes.Transparent, outlinePen, screenBounds);

            var handleRects = GetHandleRects(screenBounds);
            foreach (var handleRect in handleRects)
            {
                dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), handleRect);
            }
        }

        /// <summary>
        /// The order of this list must match the HandlePosition enum, because GetHandleAt casts the
        /// list index straight to that enum.
        /// </summary>
        private List<Rect> GetHandleRects(Rect bounds)
        {
            const double handleSize = 8.0;
            const double halfHandleSize = handleSize / 2;
            
            return new List<Rect>
            {
                new Rect(bounds.Left - halfHandleSize, bounds.Top - halfHandleSize, handleSize, handleSize),
                new Rect(bounds.Left + bounds.Width / 2 - halfHandleSize, bounds.Top - halfHandleSize, handleSize, handleSize),
                new Rect(bounds.Right - halfHandleSize, bounds.Top - halfHandleSize, handleSize, handleSize),
                new Rect(bounds.Left - halfHandleSize, bounds.Top + bounds.Height / 2 - halfHandleSize, handleSize, handleSize),
                new Rect(bounds.Right - halfHandleSize, bounds.Top + bounds.Height / 2 - halfHandleSize, handleSize, handleSize),
                new Rect(bounds.Left - halfHandleSize, bounds.Bottom - halfHandleSize, handleSize, handleSize),
                new Rect(bounds.Left + bounds.Width / 2 - halfHandleSize, bounds.Bottom - halfHandleSize, handleSize, handleSize),
                new Rect(bounds.Right - halfHandleSize, bounds.Bottom - halfHandleSize, handleSize, handleSize)
            };
        }

        private HandlePosition GetHandleAt(Point screenPoint)
        {
            if (!_selectedLayers.Any()) return HandlePosition.None;

            var groupBounds = GetGroupBounds(); // Limites na escala 1280x720
            if (groupBounds.IsEmpty) return HandlePosition.None;

            // Converte os limites de volta para a escala da tela antes de gerar as alças
            var screenBounds = new Rect(
                ThumbnailToScreen(groupBounds.TopLeft),
                ThumbnailToScreen(groupBounds.BottomRight)
            );
            
            var handleRects = GetHandleRects(screenBounds);
            for (int i = 0; i < handleRects.Count; i++)
            {
                if (handleRects[i].Contains(screenPoint))
                    return (HandlePosition)i;
            }
            return HandlePosition.None;
        }

        private void ResizeSelectedLayers(Point screenMousePosition)
        {
            // Calcula os limites do grupo já na escala 1280x720
            Rect groupBounds = GetGroupBounds();

            // Groups under one logical unit are skipped, since scale factors would be divided by
            // their width or height.
            if (groupBounds.IsEmpty || groupBounds.Width < 1 || groupBounds.Height < 1)
                return;

            // Converte a posição do mouse para a escala lógica
            Point currentMousePosLogic = ScreenToThumbnail(screenMousePosition);

            if (currentMousePosLogic.X < 0) // Ponto do mouse fora da imagem
                return;

            // Calcula a geometria da nova caixa de delimitação
            double newLeft = groupBounds.Left;
            double newTop = groupBounds.Top;
            double newRight = groupBounds.Right;
            double newBottom = groupBounds.Bottom;

            switch (_activeHandle)
            {
                case HandlePosition.TopLeft: newTop = currentMousePosLogic.Y; newLeft = currentMousePosLogic.X; break;
                case HandlePosition.Top: newTop = currentMousePosLogic.Y; break;
                case HandlePosition.TopRight: newTop = currentMousePosLogic.Y; newRight = currentMousePosLogic.X; break;
                case HandlePosition.Left: newLeft = currentMousePosLogic.X; break;
                case HandlePosition.Right: newRight = currentMousePosLogic.X; break;
                case HandlePosition.BottomLeft: newBottom = currentMousePosLogic.Y; newLeft = currentMousePosLogic.X; break;
                case HandlePosition.Bottom: newBottom = currentMousePosLogic.Y; break;
                case HandlePosition.BottomRight: newBottom = currentMousePosLogic.Y; newRight = currentMousePosLogic.X; break;
            }

            // Rect from two points normalises, so dragging a handle past the opposite edge flips
            // the box rather than producing negative size.
            var newGroupBounds = new Rect(new Point(newLeft, newTop), new Point(newRight, newBottom));

            // The resize is rejected, not clamped, below 20 logical units, so the group stops
            // changing until the mouse moves back.
            double minSize = 20;
            // Verificação de tamanho mínimo nas coordenadas lógicas
            if (newGroupBounds.Width < minSize || newGroupBounds.Height < minSize)
                return;

            // Calcula a escala com base nas dimensões lógicas
            double scaleX = newGroupBounds.Width / groupBounds.Width;
            double scaleY = newGroupBounds.Height / groupBounds.Height;

            // Aplica a transformação a cada camada selecionada
            foreach (var layer in _selectedLayers)
            {
                double relativeX = layer.Bounds.Left - groupBounds.Left;
                double relativeY = layer.Bounds.Top - groupBounds.Top;

                var newLayerBounds = new Rect(
                    newGroupBounds.Left + (relativeX * scaleX),
                    newGroupBounds.Top + (relativeY * scaleY),
                    layer.Bounds.Width * scaleX,
                    layer.Bounds.Height * scaleY
                );

                // O método Resize espera um Rect lógico
                layer.Resize(newLayerBounds);
            }
        }

        /// <summary>
        /// Renderiza todas as camadas em um único bitmap de 1280x720.
        /// </summary>
        public RenderTargetBitmap RenderLayersToBitmap()
        {
            // 1. Salva a seleção atual para restaurar depois
            var originalSelection = new List<Layer>(SelectedLayers);
            ClearSelection();

            // 2. Cria um visual em memória para desenhar as camadas
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // An opaque black background is drawn first, so transparent areas of the frame
                // come out black in the bitmap.
                dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, 1280, 720));

                foreach (var layer in Layers.OrderBy(l => l is ImageLayer ? 0 : 1))
                {
                    layer.Draw(dc, false);
                }
            }

            // 3. Renderiza o visual para um bitmap
            var renderTargetBitmap = new RenderTargetBitmap(
                1280, 720,          // Largura e altura do destino
                96, 96,             // Resolução horizontal e vertical (DPI)
                PixelFormats.Pbgra32); // Formato de pixel

            renderTargetBitmap.Render(drawingVisual);
            // Freezing makes the bitmap read-only and lets it be used from other threads.
            renderTargetBitmap.Freeze(); // Congela o bitmap para otimizar o desempenho

            // 4. Restaura a seleção original
            SelectedLayers = originalSelection;
            
            return renderTargetBitmap;
        }

        /// <summary>
        /// Atualiza o tamanho da fonte de todas as camadas de texto selecionadas.
        /// </summary>
        /// <param name="newSize">O novo tamanho da fonte a ser aplicado.</param>
        public void UpdateSelectedLayersFontSize(double newSize)
        {
            var textLayers = SelectedLayers.OfType<TextLayer>();
            foreach (var textLayer in textLayers)
            {
                textLayer.SetFontSize(newSize);
            }
            InvalidateVisual();
        }
        
        /// <summary>
        /// Atualiza a família de fonte de todas as camadas de texto selecionadas.
        /// </summary>
        public void UpdateSelectedLayersFont(FontFamily newFontFamily)
        {
            var textLayers = SelectedLayers.OfType<TextLayer>();
            foreach (var textLayer in textLayers)
            {
                textLayer.FontFamily = newFontFamily;
                textLayer.UpdateFormattedText();
            }
            InvalidateVisual();
        }
    }
}
