/*
 * Tests that a movie-clip text component lays its string out in its TextMesh: wrapping into the
 * box, cutting long words, limiting lines by box height, autofitting the font size, vertical
 * centring, colour modifiers, gizmo drawing and language changes. A test configures a text from
 * Text(null), wakes it, then reads the TextMesh, running a frame after each later edit so the
 * change is laid out again.
 */
using UnityEngine;

namespace MelviFen.Unity.Tests
{
    public class UMovieClipTextTests : SceneTest
    {
        /// <summary>
        /// Fields are set before Wake so that the first layout already uses them.
        /// </summary>
        private static TextMesh Shown(string text, float fBoxWidth, float fBoxHeight, bool bAutofit = false)
        {
            UMovieClipText mcText = Text(null);
            mcText.text = text;
            mcText.boxSize = new Vector3(fBoxWidth, fBoxHeight, 0);
            mcText.autofit = bAutofit;
            return Wake(mcText).GetComponent<TextMesh>();
        }

        [Fact]
        public void ATextShowsTheStringOfItsIdWrappedIntoItsBoxAndFollowsEdits()
        {
            UMovieClipText mcText = Text(null);
            mcText.textId = "title";
            mcText.boxSize = new Vector3(40, 20, 0);
            TextMesh tm = Wake(mcText).GetComponent<TextMesh>();

            // At size 10 a character is 5 wide, so a 40 box holds 8 characters; the 11 of "Hello
            // world" break at the space.
            Assert.Equal("Hello\nworld", tm.text);

            mcText.boxSize = new Vector3(60, 20, 0);
            Engine.RunFrame(0.1f);
            // A 60 box holds 12 characters, so the words stay on one line, joined by a no-break
            // space.
            Assert.Equal("Hello\u00A0world", tm.text);

            mcText.SetText("Hi");
            Engine.RunFrame(0.1f);
            Assert.Equal("Hi", tm.text);
        }

        [Fact]
        public void AWordLongerThanTheBoxIsCutAcrossLines()
        {
            // 4 characters a line at size 10, 3 lines
            Assert.Equal("abcd\nefgh\nij", Shown("abcdefghij", 20, 30).text);
            // An existing line break is kept, and the long word is cut into 4-character pieces
            // until the three lines are full.
            Assert.Equal("Hi\nabcd\nefgh", Shown("Hi\nabcdefgh", 20, 30).text);
        }

        [Fact]
        public void TheBoxHeightLimitsTheLines()
        {
            // A 10 by 20 box holds 2 characters on 2 lines, so "cc" is dropped.
            Assert.Equal("aa\nbb", Shown("aa bb cc", 10, 20).text);
        }

        [Fact]
        public void AutofitEndsOnTheLargestFontSizeThatFits()
        {
            TextMesh tm = Shown("Hello world", 40, 10, true);

            // one line: 11 characters fit 40 at size 7 (38.5), not at size 8 (44)
            Assert.Equal(7, tm.fontSize);
            Assert.Equal("Hello\u00A0world", tm.text);
        }

        [Fact]
        public void VerticalCentreMovesAnUpperAnchorToTheMiddleOfTheBoxAndBack()
        {
            UMovieClipText mcText = Text(null);
            mcText.text = "A";
            TextMesh tm = Wake(mcText).GetComponent<TextMesh>();

            mcText.verticalCenter = true;
            Engine.RunFrame(0.1f);
            Assert.Equal(TextAnchor.MiddleLeft, tm.anchor);
            // The default box is 20 high (see the gizmo size), so the middle sits at -10.
            Assert.Equal(-10, mcText.transform.localPosition.y);

            mcText.verticalCenter = false;
            Engine.RunFrame(0.1f);
            Assert.Equal(TextAnchor.UpperLeft, tm.anchor);
            Assert.Equal(0, mcText.transform.localPosition.y);
        }

        [Fact]
        public void ATextColourIsItsOwnTimesTheInheritedOneWithClampedOffsets()
        {
            UMovieClipText mcText = Text(null);
            mcText.text = "A";
            Wake(mcText);
            mcText.SetColorModifiers(0.5f, new Color(0.5f, 1, 1, 1), new Vector4(0.75f, 0, 0, 0));

            mcText.color = new Color(1, 0.5f, 1, 1);
            Engine.RunFrame(0.1f);

            // Red is 1 × 0.5 + 0.75, clamped to 1; green is 0.5 × 1. Own and inherited alpha are
            // both 1, so the 0.5 alpha can only come from the first modifier argument.
            Assert.Equal(new Color(1, 0.5f, 1, 0.5f), mcText.renderer.material.color);
        }

        [Fact]
        public void TheGizmoDrawsTheTextBoxInTheInverseColour()
        {
            UMovieClipText mcText = Text(null);
            mcText.text = "A";
            mcText.color = new Color(1, 0.5f, 0, 1);
            mcText.transform.localPosition = new Vector3(10, 5, 1);
            Wake(mcText).gameObject.SendMessage("OnDrawGizmosSelected");

            // Each RGB channel is 1 minus the text's own channel, drawn at 0.4 alpha.
            Assert.Equal(new Color(0, 0.5f, 1, 0.4f), Gizmos.color);
            // The box centre is the position plus half the 100 by 20 default box: x 10 + 50, y 5 −
            // 10.
            Assert.Equal(new Vector3(60, -5, 1), Gizmos.lastCube.center);
            Assert.Equal(new Vector3(100, 20, 0), Gizmos.lastCube.size);
        }

        [Fact]
        public void ALanguageChangeReloadsTheSubstitutedFontAndRewrapsTheText()
        {
            UMovieClipText mcText = Text(null);
            mcText.textId = "title";
            TextMesh tm = Wake(mcText).GetComponent<TextMesh>();

            UTextManager.SetLanguage("fr");
            Engine.RunFrame(0.1f);

            // The expected font name carries the language code and a size, and the renderer then
            // draws with that font's material.
            Assert.Equal("TitleFr-fr-12", tm.font.name);
            Assert.Same(tm.font.material, mcText.renderer.material);
            Assert.Equal("Bonjour\u00A0le\u00A0monde", tm.text);
        }
    }
}
